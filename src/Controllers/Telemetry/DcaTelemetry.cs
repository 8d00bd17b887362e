/*
 * Sends telemetry out of the process in two ways. WriteEvent records event text as an information
 * entry in the Windows event log under a fixed source, using the enum value as the event ID.
 * WriteSnapshot writes snapshot text to a fixed XML file under a three-level directory inside the
 * local application data folder, with WOW64 file-system redirection disabled while it works and
 * restored afterwards. Both methods return quietly on null input and swallow every failure, so
 * callers cannot tell whether anything was written.
 */
using System.Diagnostics;
using System.IO;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interop;
using Intel.DSA.CommonCore.Models.Telemetry;
using System;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    public class DcaTelemetry : ITelemetryWriter
    {
        /// <summary>
        /// Created in this order, each level inside the previous one, below LocalApplicationData.
        /// </summary>
        private static readonly string[] _dcaDataDirectories = new string[] { "Intel", "SUR", "IDSA" };

        public void WriteEvent(string eventData, TelemetryEventIds telemetryEventId)
        {
            // Do not fail if there's no eventdata
            if (eventData == null)
                return;

            try
            {
                using (EventLog log = new EventLog())
                {
                    log.Source = "DSAService";
                    // The enum value is cast to int to become the event ID; any failure here,
                    // including one from the event source, is ignored by the catch below.
                    log.WriteEntry(eventData, EventLogEntryType.Information, (int)telemetryEventId);
                }
            }
            catch
            {
                // suppress failures due to permissions, etc
            }
        }

        public void WriteSnapshot(string snapshot, bool secureDirectory)
        {
            // Do not fail if there's no snapshot
            if (snapshot == null)
                return;

            // oldValue receives the prior redirection state and is handed back to the revert call;
            // when disabling returns false, no snapshot is written and there is nothing to revert.
            var oldValue = IntPtr.Zero;

            // In case were on x64, disable WOW64
            if (Kernel32Wrapper.Wow64DisableWow64FsRedirection(ref oldValue))
            {
                // Every step is inside this try and the catch swallows all exceptions, so the
                // revert after it still runs on failure.
                try
                {
                    IFileSystemSafety fileOperations = new Intel.DSA.CommonCore.Controllers.Computer.FileSystemSafetyController(
                    new FileSystemController());

                    // Manually Construct DSA Snapshot directory
                    var localApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    var lastPath = localApplicationData;
                    // Each parent is checked before a child is created in it, first
                    // LocalApplicationData and then each new level; secureDirectory picks
                    // CreateLocalSystemDirectory or CreateAllAccessDirectory for every level.
                    foreach (var path in _dcaDataDirectories)
                    {
                        if (fileOperations.IsDirectorySafe(lastPath, false) !=
                            PathSafetyEnum.SafeDirectory)
                        {
                            throw new Exception(lastPath + " is not a safe directory");
                        }
                        if (secureDirectory)
                        {
                            if (!fileOperations.CreateLocalSystemDirectory(lastPath, path))
                            {
                                throw new Exception("Could not create " + Path.Combine(lastPath, path));
                            }
                        }
                        else
                        {
                            if (!fileOperations.CreateAllAccessDirectory(lastPath, path))
                            {
                                throw new Exception("Could not create " + Path.Combine(lastPath, path));
                            }
                        }
                        lastPath = Path.Combine(lastPath, path);
                    }

                    // The loop checks only parents, so the deepest directory gets its own check
                    // here.
                    if (fileOperations.IsDirectorySafe(lastPath, false) !=
                        PathSafetyEnum.SafeDirectory)
                    {
                        throw new Exception(lastPath + " is not a safe directory");
                    }

                    // Logging the snapshot
                    var snapshotPath = Path.Combine(lastPath, "dsa-snapshot.xml");
                    if (fileOperations.IsFileSafe(snapshotPath, false) != PathSafetyEnum.SafeFile)
                    {
                        throw new Exception(snapshotPath + " is not a safe file");
                    }

                    // Replaces any earlier snapshot in full.
                    File.WriteAllText(snapshotPath, snapshot);
                }
                catch
                {
                    // Ignoring permission issues
                }

                // In case were on x64, revert WOW64
                Kernel32Wrapper.Wow64RevertWow64FsRedirection(oldValue);
            }
        }
    }
}
