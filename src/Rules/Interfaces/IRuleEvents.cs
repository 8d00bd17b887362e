using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.CommonCore.Rules.Models;
using DSAClientCore.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Intel.DSA.CommonCore.Rules.Interfaces
{
    /// <summary>
    /// Hooks that rule sets use to step into the scan, matching, update and telemetry stages. Each
    /// hook returns a bool, and its meaning is not the same across hooks. Most report whether a
    /// rule ran, but DeviceAnyApplicableSoftwareOverride also uses false to mean no update should
    /// be created at all. Read each hook's own summary before acting on the result.
    /// </summary>
    public interface IRuleEvents
    {
        /// <summary>
        /// Invoked when the consumer wants to initialize the Rule Set.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Invoked after all devices and their components are scanned.
        /// </summary>
        /// <param name="devices">List of all devices that were scanned, mutable.</param>
        /// <returns>True if a rule was executed.</returns>
        bool AfterDeviceScan(List<MutableDevice> devices);

        /// <summary>
        /// Invoked after all devices and their components are scanned, to modify the matched driver config as needed
        /// </summary>
        bool AfterFindMatchingDriverConfiguration(Device matchedDevice, IReadOnlyCollection<Device> devices, SoftwareConfiguration matchedConfiguration, SoftwareConfigurationComponent matchedComponent, out bool skipDevice);

        /// <summary>
        /// Invoked after Dsa finds the most recent driver for Nvidia, AMD, and Intel graphics
        /// </summary>
        /// <param name="device">device we're getting driver for </param>
        /// <param name="mostRecentDriver">the found driver</param>
        /// <returns>true if mostRecentDriver was found through rules</returns>
        bool AfterGetMostRecentDriver(Device device, out Driver mostRecentDriver);

        /// <summary>
        /// Indiciate whether or not OemCustomized flag needs to turned on.
        /// </summary>
        bool NeedToGetOemCustomized(SoftwareConfigurationComponent matchedComponent, out bool getOemCustomized);

        /// <summary>
        /// Override DeviceAnyApplicableSoftware calculation.
        /// </summary>
        /// <param name="matchedDriverConfigPairs">Collection of matched device driver configuration pairs.</param>
        /// <param name="anyApplicableSoftware">DeviceAnyApplicableSoftware</param>
        /// <returns>True if a rule was executed to determine DeviceAnyApplicableSoftware. False if no update should be created at all.</returns>
        bool DeviceAnyApplicableSoftwareOverride(List<DeviceDriverConfigurationPair> matchedDriverConfigPairs, bool isIntelSystem, bool isGraphicsDch, out bool anyApplicableSoftware);

        /// <summary>
        /// Invoked after determining if a MutableUpdate is an update.
        /// </summary>
        /// <param name="matchedDriverConfigPair">the device driver configuration pair matching this update determination.</param>
        bool AfterIsDriverUpdate(DeviceDriverConfigurationPair matchedDriverConfigPair, bool isIntelSystem, bool isGraphicsDch, out bool isUpdate);

        /// <summary>
        /// Invoked after creating the driver updates.
        /// </summary>
        /// <param name="updates">driver updates list.</param>
        /// <param name="matchedDriverConfigPairs">list of matched device driver configuration pairs.</param>
        bool AfterGetDriverUpdates(List<MutableUpdate> updates, List<DeviceDriverConfigurationPair> matchedDriverConfigPairs);

        /// <summary>
        /// Invoked after creating the DeviceComponents.
        /// </summary>
        bool AfterGetDeviceComponents(List<MutableDeviceComponent> deviceComponents);

        /// <summary>
        /// <para>Invoked during telemetry snapshot generation process for systems that are not supported by default with this application.</para>
        /// <para>Can modify telemetry snapshot structures to be included in the telemetry snapshot.</para>
        /// <para>If overriden, these properties will be added or overridden in the telemetry snapshot:</para>
        /// <para>- anyApplicableSoftwareFromCustomDetection will set or override AnyUpdatesFound property.</para>
        /// <para>- customDetectionApplicationsForTelemetrySnapshot will get added to telemetry snapshot Applications property.</para>
        /// <para>- customDetectionProgramComponents will get added to telemetry snapshot SystemComponents property.</para>
        /// <para>- customDetectionUpdates will get added to telemetry snapshot UpdatesInstalled property.</para>
        /// </summary>
        /// <param name="userLanguage">User language acquired.</param>
        /// <param name="systemInventory">The SystemInventory for the system.</param>
        /// <param name="devices">List of devices found on the system.</param>
        /// <param name="storageDevices">List of physical storage devices found on the system.</param>
        /// <param name="customConfigurations">List of custom configurations loaded.</param>
        /// <param name="operatingSystemId">The Id for the OperatingSystem.</param>
        /// <param name="customDetectionApplicationsForTelemetrySnapshot">List of Applications, as detected by the custom detection rules, to be added to the telemetry snapshot.</param>
        /// <param name="customDetectionUpdates">List of Updates installed, as detected by the custom detection rules, to be added to the telemetry snapshot.</param>
        /// <param name="customDetectionProgramComponents">List of SystemComponents, as detected by the custom detection rules, to be added to the telemetry snapshot.</param>
        /// <param name="anyApplicableSoftwareFromCustomDetection">Flags whether any updates were found by the custom detection rules to be added to the telemetry snapshot.</param>
        /// <param name="logFiles">log file names and contents to be added to the telemetry snapshot.</param>
        bool CustomUpdateDetermination(UserLanguage userLanguage, SystemInventory systemInventory, ReadOnlyCollection<Device> devices, ReadOnlyCollection<Device> storageDevices, ReadOnlyCollection<SoftwareConfiguration> customConfigurations, string operatingSystemId, out List<Application> customDetectionApplicationsForTelemetrySnapshot, out List<UpdateInstall> customDetectionUpdates, out List<SystemComponent> customDetectionProgramComponents, out bool anyApplicableSoftwareFromCustomDetection, out Dictionary<string, string> logFiles);

        /// <summary>
        /// <para>Invoked if overridden to enable consumers of DSA to know what information is being displayed to the user.</para>
        /// </summary>
        /// <param name="manufacturerName">Name of the manufacturer of the computer.</param>
        /// <param name="manufacturerUri">URI of the device manufacturer.</param>
        /// <param name="messages">Collection of display messages available to the UI.</param>
        bool GetMessages(string manufacturerName, string manufacturerUri, out List<Message> messages);

        /// <summary>
        /// <para>Invoked if overridden to enable consumers of DSA to customize the messages.</para>
        /// </summary>
        /// <param name="messages">Collection of messages available to the UI.</param>
        /// <param name="notifications">Collection of messages to be used to customize the messages to display.</param>
        bool GetNotifications(List<Message> messages, out List<Notification> notifications);

        /// <summary>
        /// Invoked after creating an Update
        /// </summary>
        /// <param name="update">the MutableUpdate created</param>
        /// <param name="matchedDriverConfigPair">The DeviceDriverConfigPair matched for the update</param>
        /// <param name="isIntelSystem">Intel System or not</param>
        /// <param name="isGraphicsDch">graphics DCH or Non-DCH</param>
        /// <param name="oemSupportContactInfo">OemSupportContactInfo object containing various details relating to OEMs and new OEM field published in OEM systems (SKU Support).</param>
        bool AfterUpdateCreation(MutableUpdate update, DeviceDriverConfigurationPair matchedDriverConfigPair, bool isIntelSystem, bool isGraphicsDch, OemSupportContactInfo oemSupportContactInfo);

        /// <summary>
        /// Invoked after creating a DeviceComponent
        /// </summary>
        /// <param name="deviceComponent">the MutableDeviceComponent created</param>
        /// <param name="matchedDriverConfigPairs">Collection of matched device driver configuration pairs.</param>
        /// <param name="isIntelSystem">Intel System or not</param>
        /// <param name="isGraphicsDch">graphics DCH or Non-DCH</param>
        /// <param name="oemSupportContactInfo">OemSupportContactInfo object containing various details relating to OEMs and new OEM field published in OEM systems (SKU Support).</param>
        bool AfterDeviceComponentCreation(MutableDeviceComponent deviceComponent, List<DeviceDriverConfigurationPair> matchedDriverConfigPairs, bool isIntelSystem, bool isGraphicsDch, OemSupportContactInfo oemSupportContactInfo);
    }
}
