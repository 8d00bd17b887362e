// Stand-in for Windows WMI (System.Management), used when not on Windows:
// the error WMI raises for an invalid namespace, class or query.
namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message)
            : base(message)
        {
        }

        public ManagementException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
