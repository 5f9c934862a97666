/*
 * Drives the service's startup checks mostly in-process: each test builds EasyTuneEngineService,
 * sets registry values, board statics or the current directory, and runs a private method through
 * ServiceRunner.Invoke. One test starts the real service process on the shared registry instead.
 * Tests undo their registry keys and board changes in finally blocks, since ResetBoard restores
 * only some statics.
 */
namespace EasyTuneEngineService.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using global::EasyTuneEngineService.Preferences;
    using Microsoft.Win32;
    using Norrano.ComputerSystemHardware.BIOS.EasyMethods;
    using Norrano.ComputerSystemHardware.Mainboard;
    using Norrano.EasyTune.EasyFunctions;
    using Norrano.EnvironmentControl.Remoting.CoolingDevice.Fan;
    using Norrano.Processor;
    using Norrano.SystemManagement;
    using Xunit;

    public class StartupChecksTests
    {
        /// <summary>
        /// CoreIsolationKey and ServiceKey are relative to Registry.LocalMachine, while EasyTuneKey
        /// and ThermalConsoleKey are full paths for Registry.GetValue and SetValue.
        /// </summary>
        private const string CoreIsolationKey = @"SYSTEM\CurrentControlSet\Control\DeviceGuard\Scenarios\HypervisorEnforcedCodeIntegrity";
        private const string EasyTuneKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Norrano\EasyTune";
        private const string ThermalConsoleKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Norrano\ThermalConsole";
        private const string ServiceKey = @"SYSTEM\CurrentControlSet\Services\EasyTuneEngineService";

        public StartupChecksTests()
        {
            // Calling ResetBoard also runs ServiceRunner's static constructor, so
            // MONO_REGISTRY_PATH is set before these tests touch the registry.
            ServiceRunner.ResetBoard();
        }

        private static void SetCoreIsolation(int enabled)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(CoreIsolationKey))
            {
                key.SetValue("Enabled", enabled, RegistryValueKind.DWord);
                // Flushed so a service process started on the same registry folder can read the
                // value.
                key.Flush();
            }
        }

        private static bool InitializesEasyTuneObjects()
        {
            using (EasyTuneEngineService service = new EasyTuneEngineService())
            {
                // The service is built here without starting, so the private fan switch field is
                // filled by reflection before the private check runs; the check's bool is
                // returned.
                typeof(EasyTuneEngineService).GetField("m_fanSwitchMgr", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(service, new FanSwitchControlWrapper());
                return (bool)ServiceRunner.Invoke(service, "CheckInitialize4EasyTuneObjects");
            }
        }

        [Fact]
        public void CoreIsolationKeepsTheEasyTuneObjectsUnpublished()
        {
            SetCoreIsolation(1);
            try
            {
                // Using the test's own registry path is what lets the service see the Enabled
                // value set above.
                using (new ServiceRunner(ServiceRunner.RegistryPath))
                {
                    Assert.Contains("FanControlWrapper", ServiceRunner.Call("EnvironmentControl/FanControl"));
                    foreach (string uri in ServiceRunner.Uris.Where(uri => uri.StartsWith("EasyTune/")))
                    {
                        Assert.ThrowsAny<Exception>(() => ServiceRunner.Call(uri));
                    }
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(CoreIsolationKey);
            }
        }

        [Fact]
        public void EasyTuneGatingAppliesToIntelOnly()
        {
            // With the vendor reset to Intel the check passes; a nonzero DeviceHealthNumber makes
            // it fail, and switching the vendor to AMD makes it pass again despite that number.
            Assert.True(InitializesEasyTuneObjects());
            FanSwitchControlWrapper.DeviceHealthNumber = 57357;
            Assert.False(InitializesEasyTuneObjects());
            ProcessorInterpretor.Vendor = ProcessorVendors.AMD;
            Assert.True(InitializesEasyTuneObjects());
            FanSwitchControlWrapper.DeviceHealthNumber = 0;

            try
            {
                // Core isolation on fails the check only for Intel and records EnableCoreIsolation
                // = 1; turning it off passes and records 0.
                SetCoreIsolation(1);
                Assert.True(InitializesEasyTuneObjects());
                ProcessorInterpretor.Vendor = ProcessorVendors.Intel;
                Assert.False(InitializesEasyTuneObjects());
                Assert.Equal(1, Registry.GetValue(EasyTuneKey, "EnableCoreIsolation", null));

                SetCoreIsolation(0);
                Assert.True(InitializesEasyTuneObjects());
                Assert.Equal(0, Registry.GetValue(EasyTuneKey, "EnableCoreIsolation", null));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(CoreIsolationKey);
            }
        }

        [Fact]
        public void HardwareRecordIsRewrittenOnlyWhenTheBoardChanges()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string record = Path.Combine(folder, HardwareAid.FileName);
            Directory.CreateDirectory(folder);
            // The hardware record is expected in the current directory, so the test works from a
            // fresh folder.
            Directory.SetCurrentDirectory(folder);
            List<TuningConfigData> table = EasySetupTableManagement.Table;

            // Both DifferentValueName values are preset to 7 and must match afterwards, so 7 means
            // the refresh left them alone, while 0 and 1 mean it rewrote them.
            Func<object> refresh = () =>
            {
                Registry.SetValue(EasyTuneKey, HardwareAid.DifferentValueName, 7);
                Registry.SetValue(ThermalConsoleKey, HardwareAid.DifferentValueName, 7);
                using (EasyTuneEngineService service = new EasyTuneEngineService())
                {
                    ServiceRunner.Invoke(service, "RefreshHardwareVerificationInfo");
                }
                Assert.Equal(Registry.GetValue(EasyTuneKey, HardwareAid.DifferentValueName, null),
                    Registry.GetValue(ThermalConsoleKey, HardwareAid.DifferentValueName, null));
                return Registry.GetValue(EasyTuneKey, HardwareAid.DifferentValueName, null);
            };

            try
            {
                // The first run, with no record file, gives 0; an unchanged board then gives 7.
                // Each later change of model, BIOS, signature or the first table default gives 1,
                // and repeating gives 7.
                Assert.Equal(0, refresh());
                Assert.Equal(7, refresh());

                Motherboard.BoardModel = "Sample Board B2";
                Assert.Equal(1, refresh());
                Assert.Contains("Sample Board B2", File.ReadAllLines(record));
                Motherboard.BoardBiosVersion = "F2";
                Assert.Equal(1, refresh());
                ProcessorInterpretor.Signature = 0x000A0671;
                Assert.Equal(1, refresh());
                table[0].DefaultValue = 40;
                Assert.Equal(1, refresh());
                Assert.Equal(7, refresh());

                ProcessorInterpretor.Signature = 0;
                Motherboard.BoardModel = "Sample Board C3";
                // With Signature 0, even a new board model leaves the values at 7.
                Assert.Equal(7, refresh());

                ProcessorInterpretor.Vendor = ProcessorVendors.AMD;
                ProcessorInterpretor.Signature = 0x00A20F10;
                EasySetupTableManagement.Table = new List<TuningConfigData>
                {
                    new TuningConfigData { ControlType = EasySetupControlTypes.Cpu, Type = TuningConfigDataType.Ratio, DefaultValue = 38 },
                    new TuningConfigData { ControlType = EasySetupControlTypes.ClockGenerator, Type = TuningConfigDataType.Voltage, DefaultValue = 1200 },
                    new TuningConfigData { ControlType = EasySetupControlTypes.ClockGenerator, Type = TuningConfigDataType.Ratio, DefaultValue = 100 },
                };
                Assert.Equal(1, refresh());
                // Lines are vendor, signature as eight uppercase hex digits, BIOS, model, then
                // "100,38": the ClockGenerator ratio and the Cpu ratio, with the 1200 voltage
                // entry left out.
                Assert.Equal(new[] { "AMD", "00A20F10", "F2", "Sample Board C3", "100,38" }, File.ReadAllLines(record));
            }
            finally
            {
                // ResetBoard does not restore these values, so they are set back here for later
                // tests. The directory change comes before the delete, which removes the folder.
                EasySetupTableManagement.Table = table;
                table[0].DefaultValue = 36;
                ProcessorInterpretor.Signature = 0x000906EA;
                Motherboard.BoardModel = "Sample Board A1";
                Motherboard.BoardBiosVersion = "F1";
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SpdDumpXmlIsKeptWithoutSpdDump()
        {
            string xml = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SPD_Dump.XML");
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            File.WriteAllText(xml, "<kept/>");
            using (EasyTuneEngineService service = new EasyTuneEngineService())
            {
                // Runs with only the XML present in the base directory, which is also the current
                // directory; the file must survive.
                ServiceRunner.Invoke(service, "HandleThread4SpdDump");
            }
            Assert.True(File.Exists(xml));
            File.Delete(xml);
        }

        [Fact]
        public void DelayOnStartIsStoredUnderTheServiceKey()
        {
            Registry.LocalMachine.CreateSubKey(ServiceKey).Close();
            try
            {
                ServicePreferences preferences = new ServicePreferences();
                // The service key must exist first; disabling writes DelayOnStart = 0 under it.
                preferences.EnableDelayOnStart(true);
                Assert.True(preferences.IsEnableDelayOnStart());
                preferences.EnableDelayOnStart(false);
                Assert.Equal(0, Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + ServiceKey, "DelayOnStart", null));
                Assert.False(preferences.IsEnableDelayOnStart());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(ServiceKey);
            }
        }

        [Fact]
        public void DelayOnStartIsDroppedWithoutTheKeyAndOnlyOneEnables()
        {
            ServicePreferences preferences = new ServicePreferences();
            // Without the service key, enabling creates no key and reads back as disabled.
            preferences.EnableDelayOnStart(true);
            Assert.Null(Registry.LocalMachine.OpenSubKey(ServiceKey));
            Assert.False(preferences.IsEnableDelayOnStart());

            // SetValue creates the key; a value of 2 still reads as disabled.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + ServiceKey, "DelayOnStart", 2);
            try
            {
                Assert.False(preferences.IsEnableDelayOnStart());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(ServiceKey);
            }
        }
    }
}
