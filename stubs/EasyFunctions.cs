// Replacement for the maker's EasyFunction files: the hardware record and the address file, both
// in the working directory.
namespace Norrano.EasyTune.EasyFunctions
{
    using System;
    using System.IO;
    using Microsoft.Win32;
    using Norrano.WinRegistry;

    /// <summary>The record of the hardware that the service last started on.</summary>
    public class HardwareAid
    {
        public const string FileName = "HardwareAid.txt";
        public const string DifferentValueName = "HardwareDifferent";

        private readonly string m_path = Path.Combine(Directory.GetCurrentDirectory(), FileName);

        public bool IsExist()
        {
            return File.Exists(m_path);
        }

        public void Create(string vendor, uint signature, string biosVersion, string model, params uint[] ratios)
        {
            Write(vendor, signature, biosVersion, model, ratios);
        }

        /// <summary>Lines: vendor, signature, BIOS version, model, ratios.</summary>
        public void Write(string vendor, uint signature, string biosVersion, string model, params uint[] ratios)
        {
            File.WriteAllLines(m_path, new[] { vendor, Describe(signature, biosVersion, model, ratios) });
        }

        public bool IsModelDifferent(string model)
        {
            return Read()[3] != model;
        }

        public bool IsDifferent(uint signature, string biosVersion, string model, params uint[] ratios)
        {
            return string.Join("\n", Read(), 1, 4) != Describe(signature, biosVersion, model, ratios);
        }

        /// <summary>Tells the product under SOFTWARE\Norrano whether the hardware changed.</summary>
        public void WriteDifferent(string productName, bool bDifferent)
        {
            string subFolder;
            string advanceSubFolder;

            RegistryNorranoKeyPath.Get(productName, false, out subFolder, out advanceSubFolder);
            new RegistryKeyHandle().WriteDwordValue(RegistryHive.LocalMachine, subFolder, DifferentValueName, bDifferent ? 1u : 0u);
        }

        private static string Describe(uint signature, string biosVersion, string model, uint[] ratios)
        {
            return string.Join("\n", signature.ToString("X8"), biosVersion, model, string.Join(",", ratios));
        }

        private string[] Read()
        {
            return File.ReadAllText(m_path).Replace("\r", string.Empty).Split('\n');
        }
    }
}

namespace Norrano.EasyTune.EasyFunctions.InputOutput
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public class EasyFunctionAddressManagement
    {
        public const string FileName = "EasyFunctionAddress.txt";

        /// <summary>The EasyFunction addresses that the BIOS reports (device state), by name.</summary>
        public static Dictionary<string, uint> Addresses { get; set; } = new Dictionary<string, uint>();

        public void CreateFile()
        {
            File.WriteAllLines(Path.Combine(Directory.GetCurrentDirectory(), FileName),
                Addresses.Select(item => string.Format("{0}=0x{1:X8}", item.Key, item.Value)));
        }
    }
}
