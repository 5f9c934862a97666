// Replacement for the maker's board group number parsers.
namespace Norrano.EnvironmentControl.Common.Mainboard.GroupNumber
{
    public class MotherboardGroupIdentificationBasicDescription
    {
        public uint PlatformNumber { get; set; }
    }

    public static class MotherboardGroupBasicParser
    {
        /// <summary>The platform number stands in bits 16-31 of the group number.</summary>
        public static bool ToDescription(ulong groupNumber, out MotherboardGroupIdentificationBasicDescription description)
        {
            description = new MotherboardGroupIdentificationBasicDescription
            {
                PlatformNumber = (uint)((groupNumber >> 16) & 0xFFFF),
            };
            return true;
        }
    }
}

namespace Norrano.EnvironmentControl.Common.Mainboard.GroupNumber.Amd
{
    public enum AmdMotherboardPlatformSeries
    {
        Unknown,
        RyzenBasedPlatform,
        Threadripper,
    }

    public static class AmdMotherboardGroupParser
    {
        public static AmdMotherboardPlatformSeries To(uint platformNumber)
        {
            switch (platformNumber)
            {
                case 1:
                    return AmdMotherboardPlatformSeries.RyzenBasedPlatform;
                case 2:
                    return AmdMotherboardPlatformSeries.Threadripper;
                default:
                    return AmdMotherboardPlatformSeries.Unknown;
            }
        }
    }
}
