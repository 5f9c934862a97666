// Device stand-ins for the maker's remote objects that the service publishes over IPC. Each keeps
// its device's state in public static properties; the service and its clients read or write it.
namespace Norrano.Engine.Remoting
{
    using System;

    /// <summary>Published for the service's whole life: no lease, so remoting never disconnects it.</summary>
    public abstract class RemotableObject : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}

namespace Norrano.Engine.Remoting.ServiceProcess
{
    public class EngineServiceProcess : RemotableObject
    {
    }
}

namespace Norrano.EasyTune.Remoting.Overclock
{
    using Norrano.EasyTune.Common.Overclock.QuickBoost;
    using Norrano.Engine.Remoting;

    /// <summary>Holds a copy of the device's overclock values once refreshed.</summary>
    public abstract class OverclockDataWrapper : RemotableObject
    {
        private uint[] m_values;

        public bool IsLoaded
        {
            get { return m_values != null; }
        }

        protected abstract uint[] DeviceValues { get; }

        public void Refresh()
        {
            m_values = (uint[])DeviceValues.Clone();
        }

        public void Clear()
        {
            m_values = null;
        }
    }

    public class OverclockAdvancedControlWrapper : OverclockDataWrapper
    {
        /// <summary>CPU ratio and base clock (MHz) of the board.</summary>
        public static uint[] Values { get; set; } = { 36, 100 };

        protected override uint[] DeviceValues
        {
            get { return Values; }
        }
    }

    public class OverclockBasicControlWrapper : OverclockDataWrapper
    {
        /// <summary>CPU ratio and memory multiplier of the board.</summary>
        public static uint[] Values { get; set; } = { 36, 24 };

        protected override uint[] DeviceValues
        {
            get { return Values; }
        }
    }

    public class PowerProtectionControlWrapper : OverclockDataWrapper
    {
        /// <summary>Power limits (W) of the board.</summary>
        public static uint[] Values { get; set; } = { 95, 125 };

        protected override uint[] DeviceValues
        {
            get { return Values; }
        }
    }

    public class MemoryTimingControlWrapper : RemotableObject
    {
    }

    public class QuickBoostControlWrapper : RemotableObject, IQuickBoostControlWrapper
    {
        public QuickBoostControlWrapper()
        {
            this.CurrentLevel = QuickBoostLevels.Normal;
        }

        public QuickBoostControlWrapper(OverclockBasicControlWrapper basic, OverclockAdvancedControlWrapper advanced)
            : this()
        {
        }

        /// <summary>Whether the board supports QuickBoost.</summary>
        public static bool Supported { get; set; } = true;

        /// <summary>Whether the board applies a level while running.</summary>
        public static bool RealTime { get; set; }

        /// <summary>The level the running hardware has; only SetLevel_RealTime applies one at once.</summary>
        public static QuickBoostLevels AppliedLevel { get; set; } = QuickBoostLevels.Normal;

        public event QuickBoostLevelChangedEventHandler LevelChanged;

        public bool IsSupported
        {
            get { return Supported; }
        }

        public bool RealTimeOverclock
        {
            get { return RealTime; }
        }

        public QuickBoostLevels CurrentLevel { get; private set; }

        public void SetLevel(QuickBoostLevels level)
        {
            this.CurrentLevel = level;
            LevelChanged?.Invoke(this, new QuickBoostLevelChangedEventArgs(level));
        }

        public void SetLevel_RealTime(QuickBoostLevels level)
        {
            AppliedLevel = level;
            SetLevel(level);
        }
    }
}

namespace Norrano.EnvironmentControl.Remoting.CoolingDevice.Fan
{
    using Norrano.Engine.Remoting;

    public class FanControlWrapper : RemotableObject
    {
    }

    public class SmartGuardianFanControlWrapper : RemotableObject
    {
    }

    public class SmartFanEmbeddedControlSwitchWrapper : RemotableObject
    {
    }

    public class HighAmperageFanHeaderManagementWrapper : RemotableObject
    {
    }

    public class SmartGuardianFanControlCoordinateSystemWrapper : RemotableObject
    {
    }

    public class FanSwitchControlWrapper : RemotableObject
    {
        /// <summary>The health number that the fan switch reports.</summary>
        public static uint DeviceHealthNumber { get; set; }

        public uint HealthNumber
        {
            get { return DeviceHealthNumber; }
        }
    }
}

namespace Norrano.EnvironmentControl.Remoting.CoolingDevice.Fan.AutoFanStopMode
{
    public class AutoFanStopManagementWrapper : Norrano.Engine.Remoting.RemotableObject
    {
    }
}

namespace Norrano.EnvironmentControl.Remoting.HardwareMonitor
{
    public class HardwareMonitorControlWrapper : Norrano.Engine.Remoting.RemotableObject
    {
    }
}

namespace Norrano.EnvironmentControl.Remoting.Mainboard
{
    public class SystemInfoControlWrapper : Norrano.Engine.Remoting.RemotableObject
    {
    }
}

namespace Norrano.EnvironmentControl.Remoting.PowerManagementProtocol
{
    public class PowerSupplyManagementWrapper : Norrano.Engine.Remoting.RemotableObject
    {
    }
}
