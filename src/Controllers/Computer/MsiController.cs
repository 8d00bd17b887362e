using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;
using System;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Reads the versions of installed products from the Windows Installer registry layout.
    /// </summary>
    public class MsiController
    {
        private const string UPGRADE_CODES_KEY = @"SOFTWARE\Classes\Installer\UpgradeCodes\";
        private const string UNINSTALL_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        private readonly ILogging _logging;

        public MsiController(ILogging logging)
        {
            _logging = logging;
        }

        /// <summary>
        /// Returns the version of the first installed product of the upgrade code, or null.
        /// </summary>
        public string GetVersionFromUpgradeCode(Guid upgradeCode, IRegistry registry)
        {
            using (RegistryKey key = registry.GetRegistryKey(RegistryHive.LocalMachine, UPGRADE_CODES_KEY + PackCode(upgradeCode.ToString("N"))))
            {
                if (key == null)
                {
                    return null;
                }

                // The value names are the packed product codes of the products installed with this upgrade code
                foreach (string packedProductCode in key.GetValueNames())
                {
                    _logging.TraceInformation($"Product code {packedProductCode} found for upgrade code {upgradeCode}", GetType());
                    string version = GetVersionFromProductCode(new Guid(PackCode(packedProductCode)), registry);
                    if (version != null)
                    {
                        return version;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the version of the installed product, from its uninstall entry (64-bit, then 32-bit view), or null.
        /// </summary>
        public string GetVersionFromProductCode(Guid productCode, IRegistry registry)
        {
            foreach (bool force32Bit in new[] { false, true })
            {
                using (RegistryKey key = registry.GetRegistryKey(RegistryHive.LocalMachine, UNINSTALL_KEY + productCode.ToString("B").ToUpperInvariant(), force32Bit))
                {
                    string version = registry.GetStringValue(key, "DisplayVersion");
                    if (version != null)
                    {
                        return version;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Packs a code of 32 hex digits the way Windows Installer stores it, or unpacks a packed one:
        /// the first three groups reversed, the remaining bytes with their digits swapped.
        /// </summary>
        private static string PackCode(string code)
        {
            string hex = code.ToUpperInvariant();
            return CrossSolutionCommon.Reverse(hex.Substring(0, 8))
                + CrossSolutionCommon.Reverse(hex.Substring(8, 4))
                + CrossSolutionCommon.Reverse(hex.Substring(12, 4))
                + CrossSolutionCommon.PairwiseReverse(hex.Substring(16));
        }
    }
}
