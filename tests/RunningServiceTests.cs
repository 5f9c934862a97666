namespace EasyTuneEngineService.Tests
{
    using System;
    using System.IO;
    using System.Linq;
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
            this.Service = new EasyTuneEngineService();
            ServiceRunner.Invoke(this.Service, "OnStart", (object)new string[0]);
        }

        public EasyTuneEngineService Service { get; private set; }

        public void Dispose()
        {
            ServiceRunner.Invoke(this.Service, "OnStop");
        }
    }

    public class RunningServiceTests : IClassFixture<RunningService>
    {
        public RunningServiceTests()
        {
            ServiceRunner.ResetBoard();
        }

        private static T Client<T>(string uri)
        {
            return (T)Activator.GetObject(typeof(T), "ipc://NorranoEngine/" + uri);
        }

        [Fact]
        public void LevelChangeRefreshesOverclockObjectsAndWritesEcoTurboButtons()
        {
            QuickBoostControlWrapper quickBoost = Client<QuickBoostControlWrapper>("EasyTune/QuickBoost");
            OverclockDataWrapper[] overclocks = new[] { "EasyTune/OverclockAdvanced", "EasyTune/OverclockBasic", "EasyTune/PowerProtection" }
                .Select(Client<OverclockDataWrapper>).ToArray();
            Array.ForEach(overclocks, overclock => overclock.Clear());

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
            QuickBoostControlWrapper quickBoost = Client<QuickBoostControlWrapper>("EasyTune/QuickBoost");
            QuickBoostGraphicsLevels graphicsLevel;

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
