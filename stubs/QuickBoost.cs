// Stand-ins for the maker's QuickBoost types. QuickBoostGraphicsSynchronization is a device
// stand-in for the graphics card's boost level: one level per machine, in static state.
namespace Norrano.EasyTune.Common.Overclock.QuickBoost
{
    using System;
    using System.Collections.Generic;

    public enum QuickBoostLevels
    {
        Unknown,
        None,
        Auto,
        Quiet,
        Performance,
        Normal,
        Silent,
        Turbo,
        Turbo_Profile1,
        Boost,
    }

    public enum QuickBoostGraphicsLevels
    {
        Unknown,
        Normal,
        Silent,
        AutoTune,
    }

    [Serializable]
    public class QuickBoostLevelChangedEventArgs : EventArgs
    {
        public QuickBoostLevelChangedEventArgs(QuickBoostLevels newLevel)
        {
            this.NewLevel = newLevel;
        }

        public QuickBoostLevels NewLevel { get; private set; }
    }

    public delegate void QuickBoostLevelChangedEventHandler(object sender, QuickBoostLevelChangedEventArgs e);

    public interface IQuickBoostControlWrapper
    {
        event QuickBoostLevelChangedEventHandler LevelChanged;

        bool IsSupported { get; }

        bool RealTimeOverclock { get; }

        QuickBoostLevels CurrentLevel { get; }

        void SetLevel(QuickBoostLevels level);

        void SetLevel_RealTime(QuickBoostLevels level);
    }

    /// <summary>
    /// One instance per party that shares the graphics card's boost level. A write reaches every
    /// other live instance through LevelChanged, as the graphics side would see it.
    /// </summary>
    public class QuickBoostGraphicsSynchronization : IDisposable
    {
        private static readonly List<QuickBoostGraphicsSynchronization> s_instances = new List<QuickBoostGraphicsSynchronization>();

        public QuickBoostGraphicsSynchronization()
        {
            lock (s_instances)
            {
                s_instances.Add(this);
            }
        }

        /// <summary>The graphics card's boost level.</summary>
        public static QuickBoostGraphicsLevels Level { get; set; } = QuickBoostGraphicsLevels.Normal;

        public event EventHandler LevelChanged;

        public void Read(out QuickBoostGraphicsLevels level)
        {
            level = Level;
        }

        public void Write(QuickBoostGraphicsLevels level)
        {
            QuickBoostGraphicsSynchronization[] others;

            lock (s_instances)
            {
                Level = level;
                others = s_instances.FindAll(item => item != this).ToArray();
            }

            foreach (QuickBoostGraphicsSynchronization other in others)
            {
                other.LevelChanged?.Invoke(other, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            lock (s_instances)
            {
                s_instances.Remove(this);
            }
        }
    }
}
