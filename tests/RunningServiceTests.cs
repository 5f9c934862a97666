/*
 * Starts the service once for the whole class through an xUnit class fixture. The tests then check
 * what the start left on disk and in the registry, and how the service's published QuickBoost and
 * overclock objects react to level changes made through clients. Before calling OnStart,
 * RunningService prepares the folder: it removes the hardware record so the start is a first one,
 * adds an empty spddump.exe that exists only during the start, adds a stale SPD_Dump.XML, and adds
 * one EasyFunction address. OnStop runs when xUnit disposes the fixture after the class's last
 * test.
 */
namespace EasyTuneEngineService.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using Microsoft.Win32;
    using Norrano.EasyTune.EasyFunctions;
    using Norrano.EasyTune.EasyFunctions.InputOutput;
    using Norrano.EasyTune.Common.Overclock.QuickBoost;
    using Norrano.EasyTune.Remoting.Overclock;
    using Norrano.WmiAcpi.Overclock.Buttons;
    using Norrano.WmiAcpi.Overclock.Management.Buttons;
    using Xunit;

    /// <summary>The service started once in the test process; remoting registrations last as long.</summary>
    public sealed class RunningService : IDisposable
    {
        public RunningService()
        {
            ServiceRunner.ResetBoard();
            // HardwareAid builds its path from the working directory when it is constructed, but
            // the tests read the record from the base directory. So they expect the service to run
            // in that folder.
            File.Delete(Path.Combine(this.Folder, HardwareAid.FileName));
            File.WriteAllText(Path.Combine(this.Folder, "spddump.exe"), string.Empty);
            File.WriteAllText(Path.Combine(this.Folder, "SPD_Dump.XML"), "<stale/>");
            // Addresses is static. CreateFile writes each entry as its name, then 0x, then eight
            // hex digits, so 0xFED40010 becomes the line QuickBoost=0xFED40010 that the first test
            // checks.
            EasyFunctionAddressManagement.Addresses["QuickBoost"] = 0xFED40010;
            this.Service = new EasyTuneEngineService();
            // The cast makes the empty string array a single argument, OnStart's args. A params
            // object[] parameter would otherwise take the array as the whole argument list.
            ServiceRunner.Invoke(this.Service, "OnStart", (object)new string[0]);
            // Deleted straight after the start, so only OnStart could find the file.
            File.Delete(Path.Combine(this.Folder, "spddump.exe"));
        }

        public string Folder
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public EasyTuneEngineService Service { get; private set; }

        public void Dispose()
        {
            // xUnit calls Dispose once, after every test of the class has run, so the service
            // stops only then.
            ServiceRunner.Invoke(this.Service, "OnStop");
        }
    }

    public class RunningServiceTests : IClassFixture<RunningService>
    {
        private readonly RunningService m_running;

        /// <summary>
        /// xUnit passes the one shared fixture to each test instance. The reset restores the board
        /// values before every test while the service keeps running.
        /// </summary>
        public RunningServiceTests(RunningService running)
        {
            m_running = running;
            ServiceRunner.ResetBoard();
        }

        [Fact]
        public void FirstStartWritesTheHardwareRecordAndStartUpFiles()
        {
            // HardwareAid.Write puts the vendor on the first line. It then writes the signature as
            // eight hex digits, the BIOS version, the model, and the ratios joined by commas; here
            // that is only the CPU ratio default of 36.
            Assert.Equal(new[] { "Intel", "000906EA", "F1", "Sample Board A1", "36" },
                File.ReadAllLines(Path.Combine(m_running.Folder, HardwareAid.FileName)));
            foreach (string product in new[] { "EasyTune", "ThermalConsole" })
            {
                // Registry.GetValue returns a DWORD as an int, so 0 here means the product was
                // told the hardware did not change. Both products are checked.
                Assert.Equal(0, Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Norrano\" + product, HardwareAid.DifferentValueName, null));
            }

            // The stale dump is expected to be gone after a start that found spddump.exe in the
            // folder.
            Assert.False(File.Exists(Path.Combine(m_running.Folder, "SPD_Dump.XML")));
            Assert.Equal(new[] { "QuickBoost=0xFED40010" },
                File.ReadAllLines(Path.Combine(m_running.Folder, EasyFunctionAddressManagement.FileName)));
        }

        [Fact]
        public void LevelChangeRefreshesOverclockObjectsAndWritesEcoTurboButtons()
        {
            QuickBoostControlWrapper quickBoost = ServiceRunner.Client<QuickBoostControlWrapper>("EasyTune/QuickBoost");
            // The three overclock objects are fetched by their published names and typed by their
            // shared base class.
            OverclockDataWrapper[] overclocks = new[] { "EasyTune/OverclockAdvanced", "EasyTune/OverclockBasic", "EasyTune/PowerProtection" }
                .Select(ServiceRunner.Client<OverclockDataWrapper>).ToArray();
            // Clearing them first means IsLoaded afterwards shows a refresh caused by the level
            // change, not one left from start-up.
            Array.ForEach(overclocks, overclock => overclock.Clear());

            // Quiet expects the Eco mode, written by the OC panel manager, which is the choice for
            // an Intel board with StandardA. It also expects every overclock object to be
            // reloaded. Performance then expects Turbo, and Auto expects Off.
            quickBoost.SetLevel(QuickBoostLevels.Quiet);
            Assert.Equal(EcoTurboModes.Eco, OverclockButtonManagementBase.BoardMode);
            Assert.Equal(typeof(EcoTurboButtonsOCPanelManagement), OverclockButtonManagementBase.BoardModeWriter);
            Assert.All(overclocks, overclock => Assert.True(overclock.IsLoaded));

            quickBoost.SetLevel(QuickBoostLevels.Performance);
            Assert.Equal(EcoTurboModes.Turbo, OverclockButtonManagementBase.BoardMode);
            quickBoost.SetLevel(QuickBoostLevels.Auto);
            Assert.Equal(EcoTurboModes.Off, OverclockButtonManagementBase.BoardMode);
        }

        [Fact]
        public void SmartBoostKeepsSystemAndGraphicsLevelsMatched()
        {
            QuickBoostControlWrapper quickBoost = ServiceRunner.Client<QuickBoostControlWrapper>("EasyTune/QuickBoost");
            QuickBoostGraphicsLevels graphicsLevel;

            // Writes from this instance can reach the service only through another live instance's
            // LevelChanged. A system level of Turbo expects AutoTune on the graphics side, and a
            // graphics write of Silent expects Silent back as the service's level.
            using (QuickBoostGraphicsSynchronization graphics = new QuickBoostGraphicsSynchronization())
            {
                quickBoost.SetLevel(QuickBoostLevels.Turbo);
                graphics.Read(out graphicsLevel);
                Assert.Equal(QuickBoostGraphicsLevels.AutoTune, graphicsLevel);

                graphics.Write(QuickBoostGraphicsLevels.Silent);
                Assert.Equal(QuickBoostLevels.Silent, quickBoost.CurrentLevel);
            }
        }
    }
}
