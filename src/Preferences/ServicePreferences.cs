/*
 * Stores and reads a DWORD named DelayOnStart under a LocalMachine registry subkey for the engine
 * service. The constructor resolves that subkey once through RegistryServiceKeyPath, using a fixed
 * product name. The setter and getter both depend on the subkey already existing, and neither
 * creates it. Any exception from setup propagates out of the constructor.
 */
namespace EasyTuneEngineService.Preferences
{
    using System;
    using Norrano.WinRegistry;
    using Microsoft.Win32;

    [Serializable]
    internal class EasyTuneEngineServiceProcessInfo : MarshalByRefObject
    {

    }

    internal class ServicePreferences
    {
        /// <summary>
        /// Product name handed to the key-path lookup in InitObjects.
        /// </summary>
        private const string REG_SUBKEY_DEFAULT_ROOT_FOLDER = "EasyTuneEngineService";
        private const string REG_VALUE_NAME_DELAY_ON_START = "DelayOnStart";

        /// <summary>
        /// Created once in InitObjects and shared by both accessors, which return quietly if it is
        /// null.
        /// </summary>
        private RegistryKeyHandle m_registryKeyManager;

        public ServicePreferences()
        {
            InitObjects(REG_SUBKEY_DEFAULT_ROOT_FOLDER);
        }

        public string ProductName { get; protected set; }

        public RegistryHive BaseKey { get; protected set; }

        public string Subkey { get; protected set; }

        public void EnableDelayOnStart(bool bEnableDelay)
        {
            uint uiValue = 0;

            if (m_registryKeyManager == null)
            {
                return;
            }

            // Missing subkey: the write is skipped silently, so the setting is lost rather than
            // creating the key.
            if (!m_registryKeyManager.IsSubkeyExist(this.BaseKey, this.Subkey))
            {
                return;
            }

            if (bEnableDelay)
            {
                uiValue = 1;
            }
            else
            {
                uiValue = 0;
            }

            // Stored as 1 for enabled and 0 for disabled.
            m_registryKeyManager.WriteDwordValue(this.BaseKey, this.Subkey, REG_VALUE_NAME_DELAY_ON_START, uiValue);
        }

        public bool IsEnableDelayOnStart()
        {
            bool bIsEnable = false;
            uint value = 0;

            if (m_registryKeyManager == null)
            {
                return bIsEnable;
            }

            if (!m_registryKeyManager.IsSubkeyExist(this.BaseKey, this.Subkey))
            {
                return bIsEnable;
            }

            // A missing value reads as disabled, the same as an explicit 0.
            if (!m_registryKeyManager.IsValueNameExist(this.BaseKey, this.Subkey, REG_VALUE_NAME_DELAY_ON_START))
            {
                return bIsEnable;
            }

            m_registryKeyManager.ReadDwordValue(this.BaseKey, this.Subkey, REG_VALUE_NAME_DELAY_ON_START, out value);

            // Only exactly 1 counts as enabled; a stored 2, for example, yields false.
            bIsEnable = (value == 1);

            return bIsEnable;
        }

        private void InitObjects(string productName)
        {
            string strSubkey;

            try
            {
                if (m_registryKeyManager == null)
                {
                    m_registryKeyManager = new RegistryKeyHandle();
                }

                this.BaseKey = RegistryHive.LocalMachine;

                this.ProductName = productName;

                // The subkey comes back through the out parameter and becomes Subkey for all later
                // reads and writes.
                RegistryServiceKeyPath.Get(productName, out strSubkey);

                this.Subkey = strSubkey;

                m_registryKeyManager.IsSubkeyExist(this.BaseKey, strSubkey);
            }
            catch
            {
                throw;
            }
        }

        private void InitObjectsBak(string productName)
        {
            String strSubFolder;
            String strAdvanceSubFolder;

            try
            {
                if (m_registryKeyManager == null)
                {
                    m_registryKeyManager = new RegistryKeyHandle();
                }

                this.BaseKey = RegistryHive.LocalMachine;

                this.ProductName = productName;

                RegistryNorranoKeyPath.Get(productName, true, out strSubFolder, out strAdvanceSubFolder);

                this.Subkey = strAdvanceSubFolder;

                if (!m_registryKeyManager.IsSubkeyExist(this.BaseKey, strSubFolder))
                {
                    m_registryKeyManager.CreateSubKey(this.BaseKey, strSubFolder);
                }

                if (!m_registryKeyManager.IsSubkeyExist(this.BaseKey, strAdvanceSubFolder))
                {
                    m_registryKeyManager.CreateSubKey(this.BaseKey, strAdvanceSubFolder);
                }
            }
            catch
            {
                throw;
            }
        }

    }
}
