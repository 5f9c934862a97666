/*
 * Checks two sets of QuickBoost rules, one board setup at a time. The first is which Eco/Turbo
 * button manager the service writes the board mode with. The second is how SmartBoostOperation
 * keeps a QuickBoostControlWrapper and the graphics card's boost level in step. Each test starts
 * from the values ServiceRunner.ResetBoard restores, then changes some static board properties
 * (ACPI method type, processor vendor, group number, support flags) and acts. All board state is
 * static, so each expectation depends on the values set before it in the same test.
 */
namespace EasyTuneEngineService.Tests
{
    using System;
    using global::EasyTuneEngineService.Operations;
    using Norrano.EasyTune.Common.Overclock.QuickBoost;
    using Norrano.EasyTune.Remoting.Overclock;
    using Norrano.EnvironmentControl.Remoting.Mainboard;
    using Norrano.Processor;
    using Norrano.SystemManagement;
    using Norrano.WmiAcpi;
    using Norrano.WmiAcpi.Overclock.Buttons;
    using Norrano.WmiAcpi.Overclock.Management.Buttons;
    using Xunit;

    public class QuickBoostRulesTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so this reset runs before every
        /// one. The first assertions of each test depend on the board values it restores.
        /// </summary>
        public QuickBoostRulesTests()
        {
            ServiceRunner.ResetBoard();
        }

        /// <summary>The button kind that a new service's level change handler writes with, or null.</summary>
        private static Type ButtonsWrittenBy()
        {
            // Cleared first so that a null result means no button manager wrote during this call,
            // rather than a writer left over from an earlier one.
            OverclockButtonManagementBase.BoardModeWriter = null;
            using (EasyTuneEngineService service = new EasyTuneEngineService())
            {
                // The level change handler is called by name with a null sender and the Quiet
                // level. Only the kind of the writer is read back, after the service has been
                // disposed.
                ServiceRunner.Invoke(service, "QuickBoostControl_LevelChanged", null, new QuickBoostLevelChangedEventArgs(QuickBoostLevels.Quiet));
            }
            return OverclockButtonManagementBase.BoardModeWriter;
        }

        [Fact]
        public void IntelButtonsFollowTheAcpiMethodType()
        {
            // An Intel vendor with StandardA, the OC panel method, expects the OC panel manager.
            // StandardB expects the plain manager, and None expects no write at all.
            Assert.Equal(typeof(EcoTurboButtonsOCPanelManagement), ButtonsWrittenBy());
            ACPIMethodSelection.MethodType = ACPIMethodTypes.StandardB;
            Assert.Equal(typeof(EcoTurboButtonsManagement), ButtonsWrittenBy());
            ACPIMethodSelection.MethodType = ACPIMethodTypes.None;
            Assert.Null(ButtonsWrittenBy());

            // Even with StandardA, an unsupported button manager gives no write, and so does a
            // Generic vendor. Supported is set back to true first, so the last case tests only the
            // vendor.
            ACPIMethodSelection.MethodType = ACPIMethodTypes.StandardA;
            OverclockButtonManagementBase.Supported = false;
            Assert.Null(ButtonsWrittenBy());
            OverclockButtonManagementBase.Supported = true;
            ProcessorInterpretor.Vendor = ProcessorVendors.Generic;
            Assert.Null(ButtonsWrittenBy());
        }

        [Fact]
        public void AmdButtonsFollowThePlatformSeries()
        {
            ProcessorInterpretor.Vendor = ProcessorVendors.AMD;
            try
            {
                // The platform number is bits 16-31 of the group number. 0x00010000 gives 1, a
                // Ryzen platform. 0x00020005 gives 2, Threadripper, and its low bits (5) do not
                // count. With StandardA, both expect the OC panel manager.
                EasySmartFanComWrapper.GroupNumber = 0x00010000;
                Assert.Equal(typeof(EcoTurboButtonsOCPanelManagement), ButtonsWrittenBy());
                EasySmartFanComWrapper.GroupNumber = 0x00020005;
                Assert.Equal(typeof(EcoTurboButtonsOCPanelManagement), ButtonsWrittenBy());
                // Unlike an Intel board, an AMD board with StandardB expects no write rather than
                // the plain manager.
                ACPIMethodSelection.MethodType = ACPIMethodTypes.StandardB;
                Assert.Null(ButtonsWrittenBy());

                ACPIMethodSelection.MethodType = ACPIMethodTypes.StandardA;
                // 0x00030000 gives platform number 3 and 0 gives 0. AmdMotherboardGroupParser.To
                // maps both to Unknown, so no write is expected.
                EasySmartFanComWrapper.GroupNumber = 0x00030000;
                Assert.Null(ButtonsWrittenBy());
                EasySmartFanComWrapper.GroupNumber = 0;
                Assert.Null(ButtonsWrittenBy());
            }
            finally
            {
                // Puts the group number back to its initial Ryzen value, 0x00010000, even when an
                // assertion fails.
                EasySmartFanComWrapper.GroupNumber = 0x00010000;
            }
        }

        [Fact]
        public void SystemLevelSetsTheGraphicsLevelOnlyWhenItDiffers()
        {
            QuickBoostControlWrapper quickBoost = new QuickBoostControlWrapper();
            QuickBoostGraphicsLevels level;
            int writes = 0;

            // The test's own graphics instance raises LevelChanged only for Write calls made by
            // other live instances, and it never writes itself here. So writes counts only the
            // graphics writes made on the operation's side.
            using (QuickBoostGraphicsSynchronization graphics = new QuickBoostGraphicsSynchronization())
            using (new SmartBoostOperation(quickBoost))
            {
                graphics.LevelChanged += (sender, e) => writes++;
                // Each step holds a system level, the graphics level expected after it, and the
                // total number of writes so far. Normal starts out equal, so there is no write.
                // Quiet after Turbo keeps AutoTune with no new write, and so does Boost after
                // Turbo_Profile1. A write happens only when the expected level differs from the
                // current one.
                foreach (var step in new[]
                {
                    Tuple.Create(QuickBoostLevels.Normal, QuickBoostGraphicsLevels.Normal, 0),
                    Tuple.Create(QuickBoostLevels.Silent, QuickBoostGraphicsLevels.Silent, 1),
                    Tuple.Create(QuickBoostLevels.Turbo, QuickBoostGraphicsLevels.AutoTune, 2),
                    Tuple.Create(QuickBoostLevels.Quiet, QuickBoostGraphicsLevels.AutoTune, 2),
                    Tuple.Create(QuickBoostLevels.Normal, QuickBoostGraphicsLevels.Normal, 3),
                    Tuple.Create(QuickBoostLevels.Turbo_Profile1, QuickBoostGraphicsLevels.AutoTune, 4),
                    Tuple.Create(QuickBoostLevels.Boost, QuickBoostGraphicsLevels.AutoTune, 4),
                })
                {
                    quickBoost.SetLevel(step.Item1);
                    graphics.Read(out level);
                    Assert.Equal(step.Item2, level);
                    Assert.Equal(step.Item3, writes);
                }
            }
        }

        [Fact]
        public void GraphicsLevelSetsTheSystemLevelInRealTimeWhenTheBoardDoes()
        {
            QuickBoostControlWrapper quickBoost = new QuickBoostControlWrapper();
            int changes = 0;
            // SetLevel raises LevelChanged once per call, including the call made inside
            // SetLevel_RealTime, so changes counts level settings.
            quickBoost.LevelChanged += (sender, e) => changes++;

            using (QuickBoostGraphicsSynchronization graphics = new QuickBoostGraphicsSynchronization())
            using (new SmartBoostOperation(quickBoost))
            {
                // Normal is the wrapper's starting level, so writing it is expected to set no
                // level.
                graphics.Write(QuickBoostGraphicsLevels.Normal);
                Assert.Equal(0, changes);

                // AutoTune expects Boost as the system level while AppliedLevel stays Normal. Only
                // SetLevel_RealTime changes AppliedLevel, so with RealTime off the level goes
                // through SetLevel alone.
                graphics.Write(QuickBoostGraphicsLevels.AutoTune);
                Assert.Equal(QuickBoostLevels.Boost, quickBoost.CurrentLevel);
                Assert.Equal(QuickBoostLevels.Normal, QuickBoostControlWrapper.AppliedLevel);

                // With RealTime on, Silent also reaches AppliedLevel, which only SetLevel_RealTime
                // sets. The two changes counted are the one for AutoTune and the one for Silent.
                QuickBoostControlWrapper.RealTime = true;
                graphics.Write(QuickBoostGraphicsLevels.Silent);
                Assert.Equal(QuickBoostLevels.Silent, quickBoost.CurrentLevel);
                Assert.Equal(QuickBoostLevels.Silent, QuickBoostControlWrapper.AppliedLevel);
                Assert.Equal(2, changes);
            }
        }

        [Fact]
        public void UnsupportedOrDisposedOperationSyncsNothing()
        {
            QuickBoostControlWrapper quickBoost = new QuickBoostControlWrapper();
            QuickBoostGraphicsLevels level;

            // An operation made with no wrapper is unsupported, and so is one over a wrapper whose
            // board lacks QuickBoost.
            Assert.False(new SmartBoostOperation(null).IsSupported);
            QuickBoostControlWrapper.Supported = false;
            Assert.False(new SmartBoostOperation(quickBoost).IsSupported);
            QuickBoostControlWrapper.Supported = true;

            using (QuickBoostGraphicsSynchronization graphics = new QuickBoostGraphicsSynchronization())
            {
                SmartBoostOperation operation = new SmartBoostOperation(quickBoost);
                Assert.True(operation.IsSupported);
                // Once disposed, the operation links nothing. Turbo leaves the graphics level at
                // Normal instead of AutoTune, and a graphics write of Silent leaves the system
                // level at Turbo.
                operation.Dispose();

                quickBoost.SetLevel(QuickBoostLevels.Turbo);
                graphics.Read(out level);
                Assert.Equal(QuickBoostGraphicsLevels.Normal, level);
                graphics.Write(QuickBoostGraphicsLevels.Silent);
                Assert.Equal(QuickBoostLevels.Turbo, quickBoost.CurrentLevel);
            }
        }
    }
}
