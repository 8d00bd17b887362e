/*
 * Tests service control and service-name lookup in the test environment. There a service's state
 * is text in a file under ServicesDirectory, which the start and stop calls change, and WMI
 * answers come from the XML the test writes to WmiRepository. The first test covers start, stop,
 * repeated calls and unknown services through Common. The second loads a copy of the library
 * placed in a build-tree layout and checks that this copy finds the service whose path is the
 * tray, while the library outside such a tree gives the default name.
 */
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Helpers;
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace CommonCoreTests
{
    public class ServiceTests : TestEnvironment
    {
        [Fact]
        public void Services_StartAndStopThroughTheServiceControlManager()
        {
            string service = Path.Combine(ServicesDirectory, "DsaTestService");
            // The file content sets the service's state before the first call.
            File.WriteAllText(service, "Stopped");

            Assert.True(Common.StartService("DsaTestService", out string error));
            Assert.Null(error);
            Assert.Equal("Running", File.ReadAllText(service).Trim());
            // Starting a service that is already running still returns true.
            Assert.True(Common.StartService("DsaTestService", out _));

            Assert.True(Common.StopService("DsaTestService", out error));
            Assert.Equal("Stopped", File.ReadAllText(service).Trim());

            // StartService also brings a paused service to Running.
            File.WriteAllText(service, "Paused");
            Assert.True(Common.StartService("DsaTestService", out _));
            Assert.Equal("Running", File.ReadAllText(service).Trim());

            // An unknown service gives false. The error text begins with Failed to start or Failed
            // to stop and the name, followed by the InvalidOperationException.
            Assert.False(Common.StartService("NoSuchService", out error));
            Assert.StartsWith("Failed to start NoSuchService: System.InvalidOperationException", error);
            Assert.False(Common.StopService("NoSuchService", out error));
            Assert.StartsWith("Failed to stop NoSuchService: System.InvalidOperationException", error);
        }

        [Fact]
        public void Services_NameFromWmiInADevelopmentBuild()
        {
            // A copy of the library in a developer's build tree, beside the tray's build
            string tree = Path.Combine(NewFolder(), "applications.support.os-agnostic.dsa.dsa-client");
            string bin = Directory.CreateDirectory(Path.Combine(tree, "DSAService", "bin", "Debug")).FullName;
            // The library is copied into DSAService\bin\Debug, and an empty DSATray.exe is made in
            // DSATray\bin\Debug beside it.
            File.Copy(typeof(Common).Assembly.Location, Path.Combine(bin, "Intel.DSA.CommonCore.dll"));
            string tray = Path.Combine(Directory.CreateDirectory(Path.Combine(tree, "DSATray", "bin", "Debug")).FullName, "DSATray.exe");
            File.WriteAllText(tray, "");
            // WMI holds two Win32_Service instances. Only DsaTrayTest has the tray file as its
            // PathName.
            File.WriteAllText(WmiRepository, $@"<repository><namespace name='root\CIMV2'><class name='Win32_Service'>
  <instance><property name='Name' key='true'>OtherService</property><property name='PathName'>C:\other.exe</property></instance>
  <instance><property name='Name' key='true'>DsaTrayTest</property><property name='PathName'>{tray}</property></instance>
</class></namespace></repository>");

            // LoadFile loads the copy as a separate assembly with its own Global. Its Logging is
            // therefore set through reflection on the copy's types, and the copy's GetServiceName
            // is invoked the same way.
            Assembly build = Assembly.LoadFile(Path.Combine(bin, "Intel.DSA.CommonCore.dll"));
            build.GetType("Intel.DSA.CommonCore.Global").GetProperty("Logging").SetValue(null, Activator.CreateInstance(build.GetType("Intel.DSA.CommonCore.Controllers.NoLogging")));
            MethodInfo getServiceName = build.GetType("Intel.DSA.CommonCore.Helpers.Common").GetMethod("GetServiceName");
            object[] args = { "DSAService", "DSATray", "DSATray.exe", "DefaultName" };

            // The copy finds DsaTrayTest by the tray's path. Once the tray file is deleted, it
            // falls back to DefaultName, and so does the test's own library.
            Assert.Equal("DsaTrayTest", getServiceName.Invoke(null, args));
            File.Delete(tray);
            Assert.Equal("DefaultName", getServiceName.Invoke(null, args));
            Assert.Equal("DefaultName", Common.GetServiceName("DSAService", "DSATray", "DSATray.exe", "DefaultName"));
        }
    }
}
