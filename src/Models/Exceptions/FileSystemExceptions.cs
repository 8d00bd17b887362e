using System;

namespace Intel.DSA.CommonCore.Models.Exceptions
{
    // Raised or recorded in telemetry when a file or directory of the product fails its safety checks.

    public class DirectoryNotSafeException : Exception
    {
        /// <summary>
        /// Each type here adds nothing but its name, so the type is what tells one failure from
        /// another wherever it is recorded or caught.
        /// </summary>
        public DirectoryNotSafeException(string message) : base(message) { }
    }

    public class FileNotSafeException : Exception
    {
        public FileNotSafeException(string message) : base(message) { }
    }

    /// <summary>
    /// The CreateOrVerify types all take only a message, so any path or detail has to be written
    /// into that text.
    /// </summary>
    public class CreateOrVerifyMissingDirectoryException : Exception
    {
        public CreateOrVerifyMissingDirectoryException(string message) : base(message) { }
    }

    public class CreateOrVerifyUnsafeDirectoryException : Exception
    {
        public CreateOrVerifyUnsafeDirectoryException(string message) : base(message) { }
    }

    public class CreateOrVerifyCreateDirectoryFailedException : Exception
    {
        public CreateOrVerifyCreateDirectoryFailedException(string message) : base(message) { }
    }

    public class CreateOrVerifyConfirmSafeDirectoryException : Exception
    {
        public CreateOrVerifyConfirmSafeDirectoryException(string message) : base(message) { }
    }

    public class CreateOrVerifyMissingTempDirectoryException : Exception
    {
        public CreateOrVerifyMissingTempDirectoryException(string message) : base(message) { }
    }

    public class CreateOrVerifyUnsafeTreeException : Exception
    {
        public CreateOrVerifyUnsafeTreeException(string message) : base(message) { }
    }

    /// <summary>
    /// This type has only the parameterless constructor, so it carries the default Exception
    /// message and no path or detail.
    /// </summary>
    public class CreateOrVerifyInvalidPathLengthException : Exception
    {
    }

    public class CreateOrVerifyCreateFuncFailedException : Exception
    {
        public CreateOrVerifyCreateFuncFailedException(string message) : base(message) { }
    }

    /// <summary>
    /// Like the CreateOrVerify types, these differ only by name, so a handler must catch each type
    /// it cares about.
    /// </summary>
    public class VerifyDirectoryUnsafeDirectoryException : Exception
    {
        public VerifyDirectoryUnsafeDirectoryException(string message) : base(message) { }
    }

    public class VerifyDirectoryCheckPermFuncFailedException : Exception
    {
        public VerifyDirectoryCheckPermFuncFailedException(string message) : base(message) { }
    }

    public class VerifyDirectoryMissingDirectoryException : Exception
    {
        public VerifyDirectoryMissingDirectoryException(string message) : base(message) { }
    }
}
