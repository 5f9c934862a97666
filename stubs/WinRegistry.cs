// Replacement for the maker's registry helpers, over Microsoft.Win32.RegistryKey.
namespace Norrano.WinRegistry
{
    using System;
    using Microsoft.Win32;

    public class RegistryKeyHandle
    {
        private readonly RegistryView m_view;

        public RegistryKeyHandle()
            : this(RegistryView.Default)
        {
        }

        public RegistryKeyHandle(RegistryView view)
        {
            m_view = view;
        }

        public bool IsSubkeyExist(RegistryHive hive, string subkey)
        {
            using (RegistryKey key = Open(hive, subkey, false))
            {
                return key != null;
            }
        }

        public bool IsValueNameExist(RegistryHive hive, string subkey, string name)
        {
            using (RegistryKey key = Open(hive, subkey, false))
            {
                return (key != null) && (key.GetValue(name) != null);
            }
        }

        public bool ReadDwordValue(RegistryHive hive, string subkey, string name, out uint value)
        {
            value = 0;
            using (RegistryKey key = Open(hive, subkey, false))
            {
                object data = (key == null) ? null : key.GetValue(name);
                if (!(data is int))
                {
                    return false;
                }
                value = unchecked((uint)(int)data);
                return true;
            }
        }

        public bool WriteDwordValue(RegistryHive hive, string subkey, string name, uint value)
        {
            using (RegistryKey key = Open(hive, subkey, true))
            {
                key.SetValue(name, unchecked((int)value), RegistryValueKind.DWord);
                return true;
            }
        }

        public bool CreateSubKey(RegistryHive hive, string subkey)
        {
            using (RegistryKey key = Open(hive, subkey, true))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Doubled backslashes name the same key, as .NET Framework's RegistryKey takes them; Mono's
        /// would keep a second, unsynchronised copy of the key for such a name.
        /// </summary>
        private RegistryKey Open(RegistryHive hive, string subkey, bool create)
        {
            subkey = string.Join(@"\", subkey.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, m_view))
            {
                return create ? baseKey.CreateSubKey(subkey) : baseKey.OpenSubKey(subkey);
            }
        }
    }

    public static class RegistryServiceKeyPath
    {
        public static void Get(string serviceName, out string subkey)
        {
            subkey = @"SYSTEM\CurrentControlSet\Services\" + serviceName;
        }
    }

    public static class RegistryNorranoKeyPath
    {
        /// <summary>The product's folder under SOFTWARE\Norrano and, when asked for, its Advance subfolder.</summary>
        public static void Get(string productName, bool bAdvance, out string subFolder, out string advanceSubFolder)
        {
            subFolder = @"SOFTWARE\Norrano\" + productName;
            advanceSubFolder = bAdvance ? subFolder + @"\Advance" : string.Empty;
        }
    }
}
