// Device stand-ins for the CPU, the board, its BIOS, ACPI methods, overclock buttons and embedded
// controller. Each keeps the device's state in public static properties that describe one board.
namespace Norrano.Processor
{
    public enum ProcessorVendors
    {
        Generic,
        Intel,
        AMD,
    }
}

namespace Norrano.SystemManagement
{
    using Norrano.Processor;

    public static class ProcessorInterpretor
    {
        public static ProcessorVendors Vendor { get; set; } = ProcessorVendors.Intel;

        public static uint Signature { get; set; } = 0x000906EA;

        public static void GetManuature(out ProcessorVendors vendor, out uint signature)
        {
            vendor = Vendor;
            signature = Signature;
        }

        public static void GetProcessorManufacturerByPreparation(out ProcessorVendors vendor, out uint signature)
        {
            GetManuature(out vendor, out signature);
        }
    }
}

namespace Norrano.ComputerSystemHardware.Processor
{
    using Norrano.Processor;
    using Norrano.SystemManagement;

    public class GenericCPU
    {
        public ProcessorVendors Vendor
        {
            get { return ProcessorInterpretor.Vendor; }
        }

        public uint ProcessorSignature
        {
            get { return ProcessorInterpretor.Signature; }
        }
    }
}

namespace Norrano.ComputerSystemHardware.Mainboard
{
    public class Motherboard
    {
        public static string BoardModel { get; set; } = "Sample Board A1";

        public static string BoardBiosVersion { get; set; } = "F1";

        public string Model
        {
            get { return BoardModel; }
        }

        public string BiosVersion
        {
            get { return BoardBiosVersion; }
        }
    }
}

namespace Norrano.ComputerSystemHardware.BIOS.EasyMethods
{
    using System.Collections.Generic;

    public enum EasySetupControlTypes
    {
        Cpu,
        ClockGenerator,
    }

    public enum TuningConfigDataType
    {
        Ratio,
        Voltage,
    }

    public class TuningConfigData
    {
        public EasySetupControlTypes ControlType { get; set; }

        public TuningConfigDataType Type { get; set; }

        public int DefaultValue { get; set; }
    }

    /// <summary>The BIOS setup table's tuning entries.</summary>
    public class EasySetupTableManagement
    {
        public static readonly EasySetupTableManagement Instance = new EasySetupTableManagement();

        public static List<TuningConfigData> Table { get; set; } = new List<TuningConfigData>
        {
            new TuningConfigData { ControlType = EasySetupControlTypes.Cpu, Type = TuningConfigDataType.Ratio, DefaultValue = 36 },
        };

        public void GetData(EasySetupControlTypes controlType, ref List<TuningConfigData> data)
        {
            data.AddRange(Table.FindAll(item => item.ControlType == controlType));
        }
    }
}

namespace Norrano.EnvironmentControl.Remoting.Mainboard
{
    /// <summary>The embedded controller's board group number.</summary>
    public class EasySmartFanComWrapper
    {
        public static readonly EasySmartFanComWrapper Instance = new EasySmartFanComWrapper();

        /// <summary>Platform number 1 (bits 16-31): a Ryzen platform.</summary>
        public static ulong GroupNumber { get; set; } = 0x00010000;

        public bool GetGroupNumber(bool bRefresh, out ulong groupNumber)
        {
            groupNumber = GroupNumber;
            return true;
        }
    }
}

namespace Norrano.WmiAcpi
{
    public enum ACPIMethodTypes
    {
        None,
        StandardA,
        StandardB,
    }

    public static class ACPIMethodSelection
    {
        public static ACPIMethodTypes MethodType { get; set; } = ACPIMethodTypes.StandardA;

        public static bool GetMethodType(out ACPIMethodTypes methodType)
        {
            methodType = MethodType;
            return true;
        }

        public static bool IsOCPanelMethod()
        {
            return MethodType == ACPIMethodTypes.StandardA;
        }
    }
}

namespace Norrano.WmiAcpi.Overclock.Management.Buttons
{
    using System;
    using Norrano.WmiAcpi.Overclock.Buttons;

    public abstract class OverclockButtonManagementBase
    {
        public static bool Supported { get; set; } = true;

        /// <summary>The Eco/Turbo mode held by the board, and the kind of button manager that wrote it.</summary>
        public static EcoTurboModes BoardMode { get; set; }

        public static Type BoardModeWriter { get; set; }

        public bool IsSupported
        {
            get { return Supported; }
        }

        public void WriteMode(EcoTurboModes mode)
        {
            BoardMode = mode;
            BoardModeWriter = GetType();
        }
    }
}

namespace Norrano.WmiAcpi.Overclock.Buttons
{
    using Norrano.WmiAcpi.Overclock.Management.Buttons;

    public enum EcoTurboModes
    {
        Off,
        Eco,
        Turbo,
    }

    public class EcoTurboButtonsOCPanelManagement : OverclockButtonManagementBase
    {
    }

    public class EcoTurboButtonsManagement : OverclockButtonManagementBase
    {
    }
}
