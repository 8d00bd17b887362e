/*
 * Tests a WMI search controller against a fixed XML repository rather than live queries. The
 * constructor writes the fixture before each test, and each test builds controllers from it. The
 * tests then check instance naming, per-controller caching, query filtering, and how driver and
 * computer-system values are cleaned up. Several asserts rely on call order: a value cached by an
 * earlier call is expected to survive a later rewrite of the fixture.
 */
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using System.IO;
using System.Linq;
using System.Management;
using Xunit;

namespace CommonCoreTests
{
    public class WmiTests : TestEnvironment
    {
        private const string REPOSITORY = @"<repository><namespace name='root\CIMV2'>
  <class name='Win32_ComputerSystem'><instance>
    <property name='Name' key='true'>PC1</property>
    <property name='Manufacturer'>Intel Corporation</property>
    <property name='Model'>NUC8i7BEH</property>
    <property name='SystemFamily'>To Be Filled By O.E.M.</property>
    <property name='Description'>Desk&#x1;top&#xB;PC</property>
    <property name='PrimaryOwnerContact'/>
  </instance></class>
  <class name='Win32_PnPSignedDriver'>
    <instance><property name='DeviceID'>PCI\VEN_8086&amp;DEV_9A49</property><property name='Location'>PCI bus 0, device 2</property>
      <property name='DriverDate'>20210615000000.******+000</property><property name='DriverName'>oem12.inf</property>
      <property name='DriverProviderName'>Intel Corporation</property><property name='DriverVersion'>30.0.100.9684</property></instance>
    <instance><property name='DeviceID'>USB\VID_8087&amp;PID_0026</property><property name='DriverProviderName'>Microsoft</property></instance>
  </class>
  <class name='Win32_PnPEntity'>
    <instance><property name='DeviceID' key='true'>PCI\VEN_8086&amp;DEV_9A49</property><property name='Manufacturer'>Intel Corporation</property></instance>
    <instance><property name='DeviceID' key='true'>USB\VID_8087&amp;PID_0026</property><property name='Manufacturer'>Intel</property></instance>
    <instance><property name='DeviceID' key='true'>ACPI\PNP0C0A</property><property name='Manufacturer'>Microsoft</property></instance>
  </class>
</namespace></repository>";

        /// <summary>
        /// Each xUnit test gets a new class instance, so this controller and its cache start empty
        /// in every test.
        /// </summary>
        private readonly WmiSearchController _wmi = new WmiSearchController(new NoLogging());

        public WmiTests()
        {
            File.WriteAllText(WmiRepository, REPOSITORY);
        }

        [Fact]
        public void Wmi_ClassesInstancesPropertiesAndQueries()
        {
            WmiClass computerSystem = _wmi.SearchClass("Win32_ComputerSystem");
            Assert.Equal(new[] { "Win32_ComputerSystem.Name=\"PC1\"" }, computerSystem.Instances.Keys);
            // Assert.Same expects a repeated search on the same controller to return the cached
            // object, not a fresh one.
            Assert.Same(computerSystem, _wmi.SearchClass("Win32_ComputerSystem"));
            // A controller built without a logger must still resolve the same instance keys.
            Assert.Equal(computerSystem.Instances.Keys, new WmiSearchController().SearchClass("Win32_ComputerSystem").Instances.Keys);
            Assert.Equal("Intel Corporation", _wmi.SearchProperty("Win32_ComputerSystem", "Win32_ComputerSystem.Name=\"PC1\"", "Manufacturer").Value);
            Assert.Equal("DesktopPC", _wmi.SearchInstance(@"root\CIMV2", "Win32_ComputerSystem", "Win32_ComputerSystem.Name=\"PC1\"").Property("Description").Value);
            Assert.Null(_wmi.SearchProperty("Win32_ComputerSystem", "Win32_ComputerSystem.Name=\"PC1\"", "Missing"));

            // With DeviceID as the key, instance names are the raw device IDs, in document order.
            var drivers = _wmi.SearchClass(@"root\CIMV2", "Win32_PnPSignedDriver", "DeviceID");
            Assert.Equal(new[] { @"PCI\VEN_8086&DEV_9A49", @"USB\VID_8087&PID_0026" }, drivers.Instances.Keys);

            var query = "SELECT * FROM Win32_PnPSignedDriver WHERE DriverProviderName = 'Intel Corporation'";
            // Without a key argument, the single match is not named by its DeviceID.
            Assert.NotEqual(@"PCI\VEN_8086&DEV_9A49", _wmi.ExecuteWmiQuery(@"root\CIMV2", query).Single().Name);
            var found = _wmi.ExecuteWmiQuery(@"root\CIMV2", query, "DeviceID");
            Assert.Equal(new[] { @"PCI\VEN_8086&DEV_9A49" }, found.Select(i => i.Name));
            // A query with no matching instance yields null rather than an empty sequence.
            Assert.Null(_wmi.ExecuteWmiQuery(@"root\CIMV2", "SELECT * FROM Win32_PnPSignedDriver WHERE DriverProviderName = 'Nobody'"));

            File.WriteAllText(WmiRepository, REPOSITORY.Replace("Intel Corporation", "Intel"));
            // The cached result is still returned because this controller already ran the same
            // query, while a new controller reads the rewritten file and finds nothing.
            Assert.Same(found, _wmi.ExecuteWmiQuery(@"root\CIMV2", query, "DeviceID"));
            Assert.Null(new WmiSearchController(new NoLogging()).ExecuteWmiQuery(@"root\CIMV2", query, "DeviceID"));

            // Both an unknown class and an unknown namespace are expected to throw
            // ManagementException.
            Assert.Throws<ManagementException>(() => _wmi.SearchClass("Win32_NoSuchClass"));
            Assert.Throws<ManagementException>(() => _wmi.SearchClass(@"root\NoSuchNamespace", "Win32_ComputerSystem"));
        }

        [Fact]
        public void Wmi_InstanceFilterContainsAndEquality()
        {
            // Contains matching ignores case: "intel" matches "Intel Corporation" and "Intel" but
            // not "Microsoft", giving 2 of 3.
            var contains = _wmi.SearchClassWithInstanceFilter(@"root\CIMV2", "Win32_PnPEntity", "Manufacturer", "intel", SystemGatherNodeFilterMatch.Contains);
            Assert.Equal(2, contains.Instances.Count);
            // The unfiltered search of the same class on the same controller is not affected by
            // the filtered result and still returns all 3.
            Assert.Equal(3, _wmi.SearchClass(@"root\CIMV2", "Win32_PnPEntity").Instances.Count);

            var exact = new WmiSearchController(new NoLogging()).SearchClassWithInstanceFilter(@"root\CIMV2", "Win32_PnPEntity", "Manufacturer", "intel", SystemGatherNodeFilterMatch.Exact);
            // Exact matching also ignores case, so "intel" matches only the plain "Intel" entry.
            // The key path escapes its backslash as a doubled backslash.
            Assert.Equal(new[] { "Win32_PnPEntity.DeviceID=\"USB\\\\VID_8087&PID_0026\"" }, exact.Instances.Keys);

            // A whitespace-only filter value applies no filter, so all 3 instances remain.
            var unfiltered = new WmiSearchController(new NoLogging()).SearchClassWithInstanceFilter(@"root\CIMV2", "Win32_PnPEntity", "Manufacturer", " ", SystemGatherNodeFilterMatch.Exact);
            Assert.Equal(3, unfiltered.Instances.Count);
        }

        [Fact]
        public void Wmi_DriverPropertiesAndComputerSystemValues()
        {
            Global.Logging = new NoLogging();
            string device = @"PCI\VEN_8086&DEV_9A49";
            // This caches the driver class without a key first, so the lookups below must still
            // find drivers by device ID.
            _wmi.SearchClass(@"root\CIMV2", "Win32_PnPSignedDriver"); // cached without the DeviceID key
            Assert.Equal("PCI bus 0, device 2", _wmi.GetDriverProperty(device, WmiDriverProperty.DriverLocation));
            Assert.Equal("20210615000000.******+000", _wmi.GetDriverProperty(device, WmiDriverProperty.DriverDate));
            Assert.Equal("oem12.inf", _wmi.GetDriverProperty(device, WmiDriverProperty.DriverModel));
            Assert.Equal("Intel Corporation", _wmi.GetDriverProperty(device, WmiDriverProperty.DriverProvider));
            Assert.Equal("30.0.100.9684", _wmi.GetDriverProperty(device, WmiDriverProperty.DriverVersion));
            Assert.Equal("", _wmi.GetDriverProperty(@"USB\VID_8087&PID_0026", WmiDriverProperty.DriverLocation));
            Assert.Equal("", _wmi.GetDriverProperty("unknown", WmiDriverProperty.DriverVersion));
            Assert.Null(_wmi.GetDriverProperty(" ", WmiDriverProperty.DriverVersion));

            string instance = "Win32_ComputerSystem.Name=\"PC1\"";
            // An empty property element and a null property both normalize to "".
            Assert.Equal("", _wmi.NormalizeWmiPropertyValue(_wmi.SearchProperty("Win32_ComputerSystem", instance, "PrimaryOwnerContact")));
            Assert.Equal("", _wmi.NormalizeWmiPropertyValue(null));
            // The fix-up shortens the manufacturer and model values, turns the placeholder family
            // text into null, and leaves other values such as "OptiPlex 7090" unchanged.
            Assert.Equal("Intel", _wmi.FixComputerSystemValue(_wmi.NormalizeWmiPropertyValue(_wmi.SearchProperty("Win32_ComputerSystem", instance, "Manufacturer"))));
            Assert.Equal("NUC", _wmi.FixComputerSystemValue(_wmi.NormalizeWmiPropertyValue(_wmi.SearchProperty("Win32_ComputerSystem", instance, "Model"))));
            Assert.Null(_wmi.FixComputerSystemValue(_wmi.NormalizeWmiPropertyValue(_wmi.SearchProperty("Win32_ComputerSystem", instance, "SystemFamily"))));
            Assert.Equal("OptiPlex 7090", _wmi.FixComputerSystemValue("OptiPlex 7090"));
        }
    }
}
