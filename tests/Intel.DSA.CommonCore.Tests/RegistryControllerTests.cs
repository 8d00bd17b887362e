/*
 * Checks the registry wrapper by writing under one test key in the local-machine hive and reading
 * the values back. Reads go through both kinds of overload: those that take a hive and a path, and
 * those that take an open RegistryKey. The first test covers each value kind, reads of the wrong
 * type, missing values and deletion of a parent key. The second test covers read-only and writable
 * opens, the 64-bit view and the base key, all on the same KEY.
 */
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers.Computer;
using Microsoft.Win32;
using System;
using Xunit;

namespace CommonCoreTests
{
    public class RegistryControllerTests : TestEnvironment
    {
        private const string KEY = @"Software\DsaTests\Registry";

        private readonly RegistryController _registry = new RegistryController();

        [Fact]
        public void Registry_KeysAndValuesOfEachKind()
        {
            _registry.CreateKeyIfNotExist(RegistryHive.LocalMachine, KEY);
            Assert.True(_registry.DoesKeyExist(RegistryHive.LocalMachine, KEY));

            _registry.SetStringValue(RegistryHive.LocalMachine, KEY, "String", "text");
            _registry.SetIntvalue(RegistryHive.LocalMachine, KEY, "Int", 7);
            _registry.SetValue(RegistryHive.LocalMachine, KEY, "Multi", RegistryValueKind.MultiString, new[] { "a", "b" });

            Assert.Equal("text", _registry.GetStringValue(RegistryHive.LocalMachine, KEY, "String"));
            Assert.Equal(7, _registry.GetIntValue(RegistryHive.LocalMachine, KEY, "Int"));
            // Reading an int from a value stored as a string gives null, rather than converting
            // the value or throwing.
            Assert.Null(_registry.GetIntValue(RegistryHive.LocalMachine, KEY, "String"));
            // GetRegistryKey hands back an open key, which the caller disposes; the key-based
            // overloads read straight from it.
            using (RegistryKey key = _registry.GetRegistryKey(RegistryHive.LocalMachine, KEY))
            {
                Assert.Equal(new[] { "a", "b" }, _registry.GetMultiStringValue(key, "Multi"));
                Assert.Equal("text", _registry.GetStringValue(key, "String"));
            }

            // DoesValueExist needs both the name and the kind to match. Int exists but is not a
            // String, so it gives false, the same as a missing name. On success the stored value
            // comes out through the out parameter.
            Assert.True(_registry.DoesValueExist(RegistryHive.LocalMachine, KEY, "String", RegistryValueKind.String, out object value));
            Assert.Equal("text", value);
            Assert.False(_registry.DoesValueExist(RegistryHive.LocalMachine, KEY, "Int", RegistryValueKind.String, out _));
            Assert.False(_registry.DoesValueExist(RegistryHive.LocalMachine, KEY, "Missing", RegistryValueKind.String, out _));
            // The match compares arrays by their items, so a new array holding equal strings
            // matches.
            Assert.True(_registry.DoesValueMatch(RegistryHive.LocalMachine, KEY, "Multi", RegistryValueKind.MultiString, new[] { "a", "b" }));
            Assert.False(_registry.DoesValueMatch(RegistryHive.LocalMachine, KEY, "String", RegistryValueKind.String, "other"));

            _registry.DeleteValue(RegistryHive.LocalMachine, KEY, "String");
            Assert.Null(_registry.GetStringValue(RegistryHive.LocalMachine, KEY, "String"));

            // Deleting the parent Software\DsaTests removes KEY with it. Reads under the deleted
            // key then give null instead of throwing.
            _registry.DeleteKey(RegistryHive.LocalMachine, @"Software\DsaTests");
            Assert.False(_registry.DoesKeyExist(RegistryHive.LocalMachine, KEY));
            Assert.Null(_registry.GetStringValue(RegistryHive.LocalMachine, KEY, "String"));
        }

        [Fact]
        public void Registry_ViewsAndWriteAccess()
        {
            _registry.SetStringValue(RegistryHive.LocalMachine, KEY, "String", "text");

            // With the third argument true, the key opens read-only: reading works, but SetValue
            // throws UnauthorizedAccessException.
            using (RegistryKey key = _registry.GetRegistryKey(RegistryHive.LocalMachine, KEY, true))
            {
                Assert.Equal("text", key.GetValue("String"));
                Assert.Throws<UnauthorizedAccessException>(() => key.SetValue("String", "changed"));
            }

            // Passing false and then true opens the same key writable.
            using (RegistryKey key = _registry.GetRegistryKey(RegistryHive.LocalMachine, KEY, false, true))
            {
                key.SetValue("String", "changed");
            }

            // The change made through the writable key is seen through the no-32-bit-view open, so
            // both opens reach the same key here.
            using (RegistryKey key = _registry.GetRegistryKeyNo32BitOn64Bit(RegistryHive.LocalMachine, KEY))
            {
                Assert.Equal("changed", key.GetValue("String"));
            }

            // OpenBaseKey gives the hive root, from which KEY opens by its relative path.
            using (RegistryKey baseKey = _registry.OpenBaseKey(RegistryHive.LocalMachine))
            {
                Assert.NotNull(baseKey.OpenSubKey(KEY));
            }
        }
    }
}
