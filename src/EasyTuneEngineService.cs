/*
 * Runs a Windows service that publishes a set of hardware-control objects (overclocking, memory
 * timing, power protection, fans, hardware monitoring, power supply) over a .NET Remoting IPC
 * channel so other processes can call them. OnStart reports start-pending to the SCM, prepares
 * files in the executable's folder and refreshes a stored hardware record. It then registers the
 * channel, creates and marshals the objects, partly in parallel tasks, and waits for all of them
 * before reporting running. Every Init method fills one member field and needs m_ipcServer to be
 * set, so channel registration must come first. Later, a QuickBoost level change refreshes the
 * overclock objects and sets a board eco/turbo button mode, a resume from suspend clears overclock
 * data and relaunches two helper programs, and OnStop unregisters the channel.
 */
using EasyTuneEngineService.Operations;
using Norrano.ComputerSystemHardware.BIOS.EasyMethods;
using Norrano.ComputerSystemHardware.Mainboard;
using Norrano.ComputerSystemHardware.Processor;
using Norrano.Diagnostics;
using Norrano.EasyTune.Common;
using Norrano.EasyTune.Common.Overclock.QuickBoost;
using Norrano.EasyTune.EasyFunctions;
using Norrano.EasyTune.EasyFunctions.InputOutput;
using Norrano.EasyTune.Remoting.Overclock;
using Norrano.EnvironmentControl.Common.Mainboard.GroupNumber;
using Norrano.EnvironmentControl.Common.Mainboard.GroupNumber.Amd;
using Norrano.EnvironmentControl.Remoting.CoolingDevice.Fan;
using Norrano.EnvironmentControl.Remoting.CoolingDevice.Fan.AutoFanStopMode;
using Norrano.EnvironmentControl.Remoting.HardwareMonitor;
using Norrano.EnvironmentControl.Remoting.Mainboard;
using Norrano.EnvironmentControl.Remoting.PowerManagementProtocol;
using Norrano.Processor;
using Norrano.SystemManagement;
using Norrano.WinRegistry;
using Norrano.WmiAcpi;
using Norrano.WmiAcpi.Overclock;
using Norrano.WmiAcpi.Overclock.Buttons;
using Norrano.WmiAcpi.Overclock.Management.Buttons;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading.Tasks;


namespace EasyTuneEngineService
{
    #region class definition
    /// <summary>
    /// Represents a Windows service application launching EasyTune remotable object service
    /// </summary>
    public partial class EasyTuneEngineService : ServiceBase
    {
        #region constants
        /// <summary>
        /// Registry subkey names handed to HardwareAid.WriteDifferent, so the hardware-changed flag
        /// is written under both roots whenever RefreshHardwareVerificationInfo writes one.
        /// </summary>
        private const string REG_SUBKEY_DEFAULT_ROOT_FOLDER_EASYTUNE = "EasyTune";
        private const string REG_SUBKEY_DEFAULT_ROOT_FOLDER_SIV = "ThermalConsole";
        private const string STR_COMPANY_NAME = "NORRANO";
        private const string STR_ROOT_FOLDER_EASYTUNE = "EasyTune";
        private const string STR_ROOT_FOLDER_SIV = "SIV";
        /// <summary>
        /// Helper executable launched after a resume from suspend, with STR_EXE_ETOCFILE_ARGUMENTS
        /// as its command line; its path is built from the Program Files (x86) folder,
        /// STR_COMPANY_NAME and STR_ROOT_FOLDER_EASYTUNE.
        /// </summary>
        private const string STR_EXE_ETOCFILE = "etocfile.exe";
        private const string STR_EXE_ETOCFILE_ARGUMENTS = "--ResumeSuspend";
        /// <summary>
        /// Second helper launched after resume, from the STR_ROOT_FOLDER_SIV folder, with no
        /// arguments.
        /// </summary>
        private const string STR_EXE_THERMALD = "thermald.exe";
        /// <summary>
        /// If this tool is present in the working directory, HandleThread4SpdDump deletes the XML
        /// file named on the next line.
        /// </summary>
        private const string STR_EXE_SPDDUMP = "spddump.exe";
        private const string STR_XML_SPDDUMP = "SPD_Dump.XML";
        /// <summary>
        /// Lower-case vendor names compared case-insensitively with ProcessorVendors.ToString(), so
        /// the enum's "AMD" and "Intel" both match.
        /// </summary>
        private const string STR_CPU_VENDOR_AMD = "amd";
        private const string STR_CPU_VENDOR_INTEL = "intel";
        /// <summary>
        /// HKLM key whose DWORD "Enabled" IsCoreIsolationIsEnabled reads; a nonzero value keeps the
        /// overclock objects from being created on Intel processors.
        /// </summary>
        private const string REG_COREISOLATION_KEY = "SYSTEM\\\\CurrentControlSet\\\\Control\\\\DeviceGuard\\\\Scenarios\\\\HypervisorEnforcedCodeIntegrity";
        /// <summary>
        /// HKLM key where IsCoreIsolationIsEnabled mirrors the core isolation state as 1 or 0 in
        /// the value named by REG_ENABLCOREISOLATION.
        /// </summary>
        private const string REG_EASYTUNE_KEY = "SOFTWARE\\\\Norrano\\\\EasyTune";
        private const string REG_ENABLCOREISOLATION = "EnableCoreIsolation";
        /// <summary>
        /// Property names understood by the IpcChannel constructor; RegisterIPCServer puts them in
        /// a dictionary with the values below.
        /// </summary>
        private const string STR_IPC_KEY_AUTHORIZED_GROUP = "authorizedGroup";
        private const string STR_IPC_KEY_PORT_NAME = "portName";
        private const string STR_IPC_KEY_EXCLUSIVE_ADDRESS_USE = "exclusiveAddressUse";
        private const string STR_IPC_KEY_NAME = "name";
        private const string STR_IPC_VALUE_TRUE = "true";
        private const string STR_IPC_VALUE_FALSE = "false";
        private const string STR_IPC_VALUE_NAME = "ipc";
        private const string STR_IPC_PORT_NAME = "NorranoEngine";
        /// <summary>
        /// Well-known URIs each remoted object is marshaled under; a client must use the same path,
        /// so renaming one breaks clients that still use the old one.
        /// </summary>
        private const string STR_OBJECT_URI_OVERCLOCK_ADVANCED = "EasyTune/OverclockAdvanced";
        private const string STR_OBJECT_URI_OVERCLOCK_BASIC = "EasyTune/OverclockBasic";
        private const string STR_OBJECT_URI_QUICKBOOST = "EasyTune/QuickBoost";
        private const string STR_OBJECT_URI_MEMORYTIMING = "EasyTune/MemoryTiming";
        private const string STR_OBJECT_URI_POWER_PROTECTION = "EasyTune/PowerProtection";
        private const string STR_OBJECT_URI_SYSTEM_INFO = "EnvironmentControl/SystemInfo";
        private const string STR_OBJECT_URI_FAN_CONTROL = "EnvironmentControl/FanControl";
        private const string STR_OBJECT_URI_SMART_GUARDIAN_FAN_CONTROL = "EnvironmentControl/SmartGuardianFanControl";
        private const string STR_OBJECT_URI_FAN_SWITCH_CONTROL = "EnvironmentControl/FanSwitchControl";
        private const string STR_OBJECT_URI_SMART_FAN_EMBEDDED_CONTROL_SWITCH = "EnvironmentControl/SmartFanEmbeddedControlSwitch";
        private const string STR_OBJECT_URI_HARDWARE_MONITOR = "EnvironmentControl/HardwareMonitor";
        private const string STR_OBJECT_URI_SYSTEMALERT_STREAM = "EnvironmentControl/SystemAlertDataConfigStream";
        private const string STR_OBJECT_URI_MOTHERBOARD_VERIFICATION = "EnvironmentControl/MotherboardVerification";
        private const string STR_OBJECT_URI_POWER_SUPPLY_MANAGEMENT = "EnvironmentControl/PowerSupplyManagement";
        private const string STR_OBJECT_URI_ZERO_RPM_FAN_MODE_MANAGEMENT = "EnvironmentControl/AutoFanStopManagement";
        private const string STR_OBJECT_URI_HIGH_AMP_FAN_HEADER_MANAGEMENT = "EnvironmentControl/HighAmperageFanHeaderManagement";
        private const string STR_OBJECT_URI_SMART_GUARDIAN_FAN_CONTROL_COORDINATE_SYSTEM = "EnvironmentControl/SmartGuardianFanControlCoordinateSystem";
        private const string STR_OBJECT_URI_ENGINE_SERVICE_PROCESS = "ServiceProcess/EngineServiceProcess";
        /// <summary>
        /// Event source and log name used by easyTuneEngineServiceEventLog; the constructor
        /// registers the source in this log when it is missing.
        /// </summary>
        private const string STR_EVENT_SOURCE = "EasyTune Engine Service";
        private const string STR_EVENT_SOURCE_LOGNAME = "NorranoEngine";
        #endregion constants

        #region private member variables

        // IPC
        private IpcChannel m_ipcServer;

        // Engine service process
        private Norrano.Engine.Remoting.ServiceProcess.EngineServiceProcess m_engineServiceProcessManager;

        // EasyTune
        private OverclockAdvancedControlWrapper m_overclockAdvancedMgr;
        /// <summary>
        /// Overclock wrappers; ClearData4OverclockObjects clears the Basic and Advanced ones and
        /// the PowerProtection one after resume, and each level change refreshes them.
        /// </summary>
        private OverclockBasicControlWrapper m_overclockBasicMgr;
        /// <summary>
        /// Built by InitQuickBoostModuleEx from the Basic and Advanced wrappers, so it must be
        /// created after them; its LevelChanged event drives AsynQuickBoostControl_LevelChanged.
        /// </summary>
        private QuickBoostControlWrapper m_quickBoostMgr;
        private MemoryTimingControlWrapper m_memoryTimingMgr;
        private PowerProtectionControlWrapper m_powerProtectionMgr;

        // SIV
        private SystemInfoControlWrapper m_systemInfoMgr;
        /// <summary>
        /// Fan and monitoring wrappers; each stays null until its Init method has published it.
        /// </summary>
        private FanControlWrapper m_fanManager;
        private SmartGuardianFanControlWrapper m_smartGuardianFanManager;
        /// <summary>
        /// Created before all other modules because CheckInitialize4EasyTuneObjects reads its
        /// HealthNumber.
        /// </summary>
        private FanSwitchControlWrapper m_fanSwitchMgr;
        private SmartFanEmbeddedControlSwitchWrapper m_smartFanEmbeddedControlSwitch;
        private HardwareMonitorControlWrapper m_hardwareMonitorMgr;
        private Norrano.EnvironmentControl.Remoting.CoolingDevice.Fan.SmartGuardianFanControlCoordinateSystemWrapper m_smartGuardianFanCoordinateSystemManager;
        private PowerSupplyManagementWrapper m_powerSupplyMgr;
        private AutoFanStopManagementWrapper m_autoFanStopManager;
        private HighAmperageFanHeaderManagementWrapper m_highAmperageFanHeaderManager;

        //Smart Boost
        private SmartBoostOperation m_smartBoostOperator;

        // OPG
        private OverclockButtonManagementBase m_overclockButtonManager;

        #endregion private member variables

        #region constructor/destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EasyTuneEngineService"/> class
        /// </summary>
        public EasyTuneEngineService()
        {
            // Creates easyTuneEngineServiceEventLog, which the lines below configure, so it must
            // run first.
            InitializeComponent();

            // Without this flag ServiceBase never calls OnPowerEvent, and the resume handling
            // would not run.
            CanHandlePowerEvent = true;

            string eventLogName = string.Empty;
            // The old log name is STR_EVENT_SOURCE_LOGNAME followed by "Log"; if a source named
            // STR_EVENT_SOURCE_LOGNAME is still registered in that log, the whole old log is
            // deleted so entries go to the log named STR_EVENT_SOURCE_LOGNAME instead.
            string oldEventLogName = string.Format("{0}Log", STR_EVENT_SOURCE_LOGNAME);
            eventLogName = EventLog.LogNameFromSourceName(STR_EVENT_SOURCE_LOGNAME, ".");
            if (string.Compare(eventLogName, oldEventLogName, true, CultureInfo.InvariantCulture) == 0)
            {
                EventLog.Delete(eventLogName);
            }

            // An event source can belong to only one log, so it is created only when no source
            // with this name exists yet.
            if (!EventLog.SourceExists(STR_EVENT_SOURCE))
            {
                EventLog.CreateEventSource(STR_EVENT_SOURCE, STR_EVENT_SOURCE_LOGNAME);
            }

            easyTuneEngineServiceEventLog.Source = STR_EVENT_SOURCE;
            easyTuneEngineServiceEventLog.Log = STR_EVENT_SOURCE_LOGNAME;
        }
        #endregion constructor/destructor

        #region override methods

        /// <summary>
        /// When implemented in a derived class, executes when a Start command is sent to the service by the Service Control Manager (SCM) or when the operating system starts (for a service that starts automatically). Specifies actions to take when the service starts.
        /// </summary>
        /// <param name="args">Data passed by the start command.</param>
        protected override void OnStart(string[] args)
        {
            // Total start time is measured here and written to the event log at the end of
            // OnStart.
            Stopwatch initTotalWatch = Stopwatch.StartNew();
            string dbgMessage = string.Empty;

            Stopwatch handleSpdWatch = null;
            string dbgSpdMessage = string.Empty;
           
            // Update the service state to start pending.
            ReportStatus(ServiceState.SERVICE_START_PENDING, 0, 15000);

            // To be sure the working directory is EasyTuneEngineService
            WorkingDirectory.ChangeToExeDirectory();

            // Runs after the working directory change because it finds spddump.exe and the XML
            // file relative to that folder.
            HandleThread4SpdDump();

            // Both steps share one try: if CreateFile throws, RefreshHardwareVerificationInfo is
            // skipped and only the exception is logged as an error; startup continues either way.
            try
            {
                handleSpdWatch = Stopwatch.StartNew();
                // Builds a file through EasyFunctionAddressManagement; its elapsed time is logged
                // under the label UpdateSmiDataFile().
                new EasyFunctionAddressManagement().CreateFile();
                handleSpdWatch.Stop();
                dbgSpdMessage = string.Format("UpdateSmiDataFile() - {0}ms\n", handleSpdWatch.ElapsedMilliseconds);
                easyTuneEngineServiceEventLog.WriteEntry(dbgSpdMessage);

                handleSpdWatch.Restart();
                // Compares the current processor and board with the stored hardware record and
                // sets the changed flags when they differ.
                RefreshHardwareVerificationInfo();
                handleSpdWatch.Stop();
                dbgSpdMessage = string.Format("RefreshHardwareVerificationInfo() - {0}ms\n", handleSpdWatch.ElapsedMilliseconds);
                easyTuneEngineServiceEventLog.WriteEntry(dbgSpdMessage);
            }
            catch (Exception ex)
            {
                easyTuneEngineServiceEventLog.WriteEntry(ex.ToString(), EventLogEntryType.Error);
            }

            // The && short-circuits: objects are published only if the channel registered. When
            // registration fails nothing is logged here, and the service still reports running
            // with no remoted objects.
            if ((RegisterIPCServer()) && (!HandleAsyncOnStartEx6()))
            {
                dbgMessage = string.Format("HandleAsyncOnStartEx6 is failed.");
                easyTuneEngineServiceEventLog.WriteEntry(dbgMessage);
            }

            // Update the service state to running.
            ReportStatus(ServiceState.SERVICE_RUNNING, 0, 15000);

            initTotalWatch.Stop();
            dbgMessage = string.Format("OnStart - {0}ms\n", initTotalWatch.ElapsedMilliseconds);
            easyTuneEngineServiceEventLog.WriteEntry(dbgMessage);
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Stop command is sent to the service by the Service Control Manager (SCM). Specifies actions to take when a service stops running.
        /// </summary>
        protected override void OnStop()
        {
            easyTuneEngineServiceEventLog.WriteEntry("In OnStop");
            // Unregistering the channel stops it from listening; the published objects stay
            // referenced by their fields until the process ends.
            UnregisterIPCServer();
        }

        /// <summary>
        /// Executes when the computer's power status has changed.
        /// </summary>
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            // Only a resume from suspend does any work; for every status the SCM gets the base
            // implementation's return value.
            switch (powerStatus)
            {
                case PowerBroadcastStatus.Suspend:
                    // nop
                    break;

                case PowerBroadcastStatus.ResumeSuspend:
                    // Resets the overclock objects and restarts the helper programs if they are
                    // not running.
                    HandleSuspendOnPowerEvent(true);
                    break;

                default:
                    break;
            }
            return base.OnPowerEvent(powerStatus);
        }
        #endregion override methods

        #region Module Init declaration
        /// <summary>
        /// Initializes the specified item.
        /// </summary>
        /// <returns>True if it finished to execute, otherwise false.</returns>
        private bool HandleAsyncOnStartEx6()
        {
            bool bSuccess = true;
            bool bInitialize4EasyTuneObjects = true;

            // The fan switch object is published first because CheckInitialize4EasyTuneObjects
            // reads it; if publishing fails the check is skipped and the flag stays true, so the
            // overclock objects are still created.
            if (InitFanSwitchControlModule())
            {
                bInitialize4EasyTuneObjects = CheckInitialize4EasyTuneObjects();
            }
            // Its result is ignored; a failure only leaves that object unpublished.
            InitSmartFanEmbeddedControlSwitchModule();
            InitEngineServiceProcess(); //must call before others to prevent lost EegineServiceProcess related Cmd from siv.
            // The method returns only the parallel phase's result; failures in the steps above do
            // not change it.
            bSuccess = HandleAsyncOnStartEx6(bInitialize4EasyTuneObjects);
            return bSuccess;
        }

        /// <summary>
        /// Initializes the specified item.
        /// </summary>
        /// <param name="bInitialize4EasyTuneObjects">Initialize4s the easy tune objects.</param>
        /// <returns>True if it finished to execute, otherwise false.</returns>
        private bool HandleAsyncOnStartEx6(bool bInitialize4EasyTuneObjects)
        {
            // Runs up to three tasks in parallel: overclock Advanced, Basic and QuickBoost in that
            // order; MemoryTiming and PowerProtection; and the fan and monitoring set. The first
            // two start only when bInitialize4EasyTuneObjects is true.
            bool bSuccess = false;
            Stopwatch initWatch = Stopwatch.StartNew();
            List<Task> taskLis = new List<Task>();
            // Each task appends only to its own strings, and the continuation reads them after
            // every task has ended, so no two threads write the same string.
            string dbgTxtEA = string.Empty;
            string dbgTxtEB = string.Empty;
            string dbgTxtSA = string.Empty;
            string dbgTxtEAM = string.Empty;
            string dbgTxtSAM = string.Empty;
            string dbgTxtResult = string.Empty;

            Task easyTuneTaskA = null;
            Task easyTuneTaskB = null;
            Task sivTaskA = null;

            // Without a registered channel nothing can be published, so false is returned before
            // any task starts.
            if (m_ipcServer == null)
            {
                return bSuccess;
            }

            try
            {
                if (bInitialize4EasyTuneObjects)
                {
                    // Order inside this task matters: InitQuickBoostModuleEx passes
                    // m_overclockBasicMgr and m_overclockAdvancedMgr to the QuickBoost
                    // constructor, so both must be set first. Moving it to another task could hand
                    // it nulls.
                    easyTuneTaskA = Task.Factory.StartNew(() =>
                    {
                        Stopwatch taskAWatch = Stopwatch.StartNew();
                        Stopwatch moduleWatch = Stopwatch.StartNew();

                        // Per-module results only add text to the log; the method's return value
                        // is set after all tasks have finished.
                        bSuccess = InitOverlockAdvancedModule();
                        if (!bSuccess)
                        {
                            dbgTxtEA += "Failed to initial variables Overclock Advanced module\n";
                        }
                        moduleWatch.Stop();
                        // Module timings go into a separate string and are appended after the task
                        // total, so the log shows the total line first and the indented module
                        // lines under it.
                        dbgTxtEAM += string.Format("  InitOverlockAdvancedModule - spend {0}ms\n", moduleWatch.ElapsedMilliseconds);

                        moduleWatch.Restart();
                        bSuccess = InitOverlockBasicModule();
                        if (!bSuccess)
                        {
                            dbgTxtEA += "Failed to initial variables Overclock Basic module\n";
                        }
                        moduleWatch.Stop();
                        dbgTxtEAM += string.Format("  InitOverlockBasicModule - spend {0}ms\n", moduleWatch.ElapsedMilliseconds);

                        moduleWatch.Restart();
                        bSuccess = InitQuickBoostModuleEx();
                        if (!bSuccess)
                        {
                            dbgTxtEA += "Failed to initial variables QuickBoost module\n";
                        }
                        moduleWatch.Stop();
                        dbgTxtEAM += string.Format("  InitQuickBoostModuleEx - spend {0}ms\n", moduleWatch.ElapsedMilliseconds);

                        taskAWatch.Stop();
                        dbgTxtEA += string.Format("EasyTune TaskA: {0}ms\n", taskAWatch.ElapsedMilliseconds);
                        dbgTxtEA += dbgTxtEAM;
                    });
                    taskLis.Add(easyTuneTaskA);

                    // Runs at the same time as task A; neither of its modules is given another
                    // wrapper as an argument.
                    easyTuneTaskB = Task.Factory.StartNew(() =>
                    {
                        Stopwatch taskBWatch = Stopwatch.StartNew();

                        bSuccess = InitMemoryTimingModule();
                        if (!bSuccess)
                        {
                            dbgTxtEB += "Failed to initial variables MemoryTiming module\n";
                        }
                        bSuccess = InitPowerProtectionModule();
                        if (!bSuccess)
                        {
                            dbgTxtEB += "Failed to initial variables PowerProtection module\n";
                        }

                        taskBWatch.Stop();
                        dbgTxtEB += string.Format("EasyTune TaskB: {0}ms\n", taskBWatch.ElapsedMilliseconds);
                    });
                    taskLis.Add(easyTuneTaskB);
                }

                // Started whatever the flag is, so the fan and monitoring objects are published
                // even when the overclock objects are skipped.
                sivTaskA = Task.Factory.StartNew(() =>
                {
                    Stopwatch taskAWatch = Stopwatch.StartNew();
                    Stopwatch moduleWatch = Stopwatch.StartNew();

                    bSuccess = InitSystemInfoModule();
                    if (!bSuccess)
                    {
                        dbgTxtSA += "Failed to initial variables SystemInfo module\n";
                    }
                    moduleWatch.Stop();
                    dbgTxtSAM += string.Format("  InitSystemInfoModule - spend {0}ms\n", moduleWatch.ElapsedMilliseconds);

                    moduleWatch.Restart();
                    bSuccess = InitFanControlModule();
                    if (!bSuccess)
                    {
                        dbgTxtSA += "Failed to initial variables Fan module\n";
                    }
                    moduleWatch.Stop();
                    dbgTxtSAM += string.Format("  InitFanControlModule - spend {0}ms\n", moduleWatch.ElapsedMilliseconds);

                    moduleWatch.Restart();
                    bSuccess = InitSmartGuardianFanControlModule();
                    if (!bSuccess)
                    {
                        dbgTxtSA += "Failed to initial variables Smart Fan module\n";
                    }
                    moduleWatch.Stop();
                    dbgTxtSAM += string.Format("  InitSmartGuardianFanControlModule - spend {0}ms\n", moduleWatch.ElapsedMilliseconds);

                    moduleWatch.Restart();
                    bSuccess = InitHardwareMonitorModule();
                    if (!bSuccess)
                    {
                        dbgTxtSA += "Failed to initial variables HardwareMonitor module\n";
                    }
                    moduleWatch.Stop();
                    dbgTxtSAM += string.Format("  InitHardwareMonitorModule - spend {0}ms\n", moduleWatch.ElapsedMilliseconds);

                    moduleWatch.Restart();
                    bSuccess = InitPowerSupplyManagementModule();
                    if (!bSuccess)
                    {
                        dbgTxtSA += "Failed to initial variables PowerSupplyManagement module\n";
                    }
                    moduleWatch.Stop();
                    dbgTxtSAM += string.Format("  InitPowerSupplyManagementModule - spend {0}ms\n", moduleWatch.ElapsedMilliseconds);

                    moduleWatch.Restart();
                    bSuccess = InitAutoFanStopManagementModule();
                    if (!bSuccess)
                    {
                        dbgTxtSA += "Failed to initial variables AutoFanStopManagement module\n";
                    }
                    moduleWatch.Stop();
                    dbgTxtSAM += string.Format("  InitAutoFanStopManagementModule - spend {0}ms\n", moduleWatch.ElapsedMilliseconds);

                    moduleWatch.Restart();
                    bSuccess = InitHighAmperageFanHeaderManagementModule();
                    if (!bSuccess)
                    {
                        dbgTxtSA += "Failed to initial variables HighAmperageFanHeaderManagement module\n";
                    }
                    moduleWatch.Stop();
                    dbgTxtSAM += string.Format("  InitHighAmperageFanHeaderManagementModule - spend {0}ms\n", moduleWatch.ElapsedMilliseconds);

                    moduleWatch.Restart();
                    bSuccess = InitSmartGuardianFanControlCoordinateSystemModule();
                    if (!bSuccess)
                    {
                        dbgTxtSA += "Failed to initial variables SmartGuardianFanControlCoordinateSystem module\n";
                    }
                    moduleWatch.Stop();
                    dbgTxtSAM += string.Format("  InitSmartGuardianFanControlCoordinateSystemModule - spend {0}ms\n", moduleWatch.ElapsedMilliseconds);

                    taskAWatch.Stop();
                    dbgTxtSA += string.Format("SIV TaskA: {0}ms\n", taskAWatch.ElapsedMilliseconds);
                    dbgTxtSA += dbgTxtSAM;
                });
                taskLis.Add(sivTaskA);

                // ContinueWhenAll runs the continuation once every task has ended, faulted or not.
                // Wait blocks OnStart until the continuation finishes, so the service reports
                // running only after all objects are published.
                Task.Factory.ContinueWhenAll(taskLis.ToArray(), (result) =>
                {
                    initWatch.Stop();

                    // The log entry is task A's text, then task B's, then the fan task's, and last
                    // the overall elapsed time; for a task that was not started, its string stays
                    // empty and adds nothing.
                    dbgTxtResult = string.Format("{0}{1}{2}EasyTuneEngineService.HandleAsyncOnStartEx6 = {3}ms",
                        dbgTxtEA, dbgTxtEB, dbgTxtSA, initWatch.Elapsed.TotalMilliseconds);
                    easyTuneEngineServiceEventLog.WriteEntry(dbgTxtResult);

                    // Runs here, after every task, because it needs m_quickBoostMgr from task A;
                    // when the overclock tasks were skipped it finds null and creates nothing. Its
                    // return value is ignored.
                    InitSmartBoostSyncOperation();
                }).Wait();

                // True means the tasks were started and awaited, not that each module initialized;
                // module failures appear only in the log text.
                bSuccess = true;
            }
            catch (Exception ex)
            {
                // An exception from starting or waiting on the tasks is logged as a warning and
                // reported to the caller as false.
                easyTuneEngineServiceEventLog.WriteEntry(ex.ToString(), EventLogEntryType.Warning);
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Decides whether the overclock objects are created. It returns false for an Intel
        /// processor when the fan switch object's HealthNumber equals 57357u or when core isolation
        /// is enabled, and true in every other case.
        /// </summary>
        private bool CheckInitialize4EasyTuneObjects()
        {
            bool bInitialize4EasyTuneObjects = true;
            ProcessorVendors vendors = ProcessorVendors.Intel;
            uint uiSignature = 0;

            // Without the fan switch object neither test runs and the default true is returned.
            if (m_fanSwitchMgr == null)
            {
                return bInitialize4EasyTuneObjects;
            }
            try
            {
                // Only the vendor is used; the signature out value is ignored.
                ProcessorInterpretor.GetProcessorManufacturerByPreparation(out vendors, out uiSignature);

                if ((vendors == ProcessorVendors.Intel)
                    && (m_fanSwitchMgr.HealthNumber == 57357u))
                {
                    bInitialize4EasyTuneObjects = false;
                }

                // The && short-circuits, so IsCoreIsolationIsEnabled, which also writes the
                // mirrored registry flag, is called only for Intel processors.
                if ((vendors == ProcessorVendors.Intel) && (true == IsCoreIsolationIsEnabled()))
                {
                    bInitialize4EasyTuneObjects = false;
                }
            }
            catch
            {
                // A failure in vendor detection falls back to creating the objects.
                bInitialize4EasyTuneObjects = true;
            }

            return bInitialize4EasyTuneObjects;
        }

        /// <summary>
        /// Called with true from OnPowerEvent on resume; with false it only reads the folder path
        /// and does nothing else.
        /// </summary>
        private void HandleSuspendOnPowerEvent(bool bResumeSuspend)
        {
            string programFilesx86 = string.Empty;

            RetrieveProgramFilesx86(out programFilesx86);
            // On an empty or blank Program Files (x86) path, no helper is started and no overclock
            // state is reset either, because the return comes before both try blocks.
            if ((string.IsNullOrEmpty(programFilesx86)) || (string.IsNullOrWhiteSpace(programFilesx86)))
            {
                return;
            }
            try
            {
                if (bResumeSuspend)
                {
                    // Overclock state is reset and the cached data of the Advanced, Basic and
                    // PowerProtection wrappers cleared before the helper is launched.
                    ResetInner4OverclockAdvancedObject();
                    ClearData4OverclockObjects();
                    AppProcess etocProcess = new AppProcess(Path.Combine(programFilesx86, STR_COMPANY_NAME, STR_ROOT_FOLDER_EASYTUNE, STR_EXE_ETOCFILE));
                    // Started only if the executable file exists and no process of it is running,
                    // so repeated resumes don't start a second copy.
                    if ((etocProcess.Exists) && (!etocProcess.IsProcessExist()))
                    {
                        etocProcess.Arguments = STR_EXE_ETOCFILE_ARGUMENTS;
                        etocProcess.Start(true);
                    }
                }
            }
            catch (Exception ex)
            {
                easyTuneEngineServiceEventLog.WriteEntry(ex.ToString(), EventLogEntryType.Warning);
            }

            // A separate try, so a failure with the first helper still lets this one be launched.
            try
            {
                if (bResumeSuspend)
                {
                    AppProcess sivProcess = new AppProcess(Path.Combine(programFilesx86, STR_COMPANY_NAME, STR_ROOT_FOLDER_SIV, STR_EXE_THERMALD));
                    if ((sivProcess.Exists) && (!sivProcess.IsProcessExist()))
                    {
                        sivProcess.Start(true);
                    }
                }
            }
            catch (Exception ex)
            {
                easyTuneEngineServiceEventLog.WriteEntry(ex.ToString(), EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// The null checks let this run when the overclock objects were never published, for
        /// example when CheckInitialize4EasyTuneObjects returned false or the channel failed to
        /// register.
        /// </summary>
        private void ClearData4OverclockObjects()
        {
            if (m_overclockAdvancedMgr != null)
            {
                m_overclockAdvancedMgr.Clear();
            }

            if (m_overclockBasicMgr != null)
            {
                m_overclockBasicMgr.Clear();
            }

            if (m_powerProtectionMgr != null)
            {
                m_powerProtectionMgr.Clear();
            }
        }

        private void ResetInner4OverclockAdvancedObject()
        {
            new OverclockAdvancedControlWrapper();
        }

        private void RetrieveProgramFilesx86(out string pPath)
        {
            pPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        }

        /// <summary>
        /// Same pattern as every Init method below: returns true at once if the field is already
        /// set, false if no IPC channel exists, otherwise constructs the wrapper, publishes it with
        /// RemotingServices.Marshal under its fixed URI and returns true. Any exception gives
        /// false. The early return also avoids marshaling a second object under a URI already in
        /// use.
        /// </summary>
        private bool InitOverlockAdvancedModule()
        {
            bool bResult = false;

            if (m_overclockAdvancedMgr != null)
            {
                bResult = true;
                return bResult;
            }

            if (m_ipcServer == null)
            {
                return bResult;
            }

            try
            {
                m_overclockAdvancedMgr = new OverclockAdvancedControlWrapper();
                // Marshal publishes this one instance under the URI on the registered channels, so
                // every client call reaches the same shared object rather than a new one.
                ObjRef objRef = RemotingServices.Marshal(m_overclockAdvancedMgr, STR_OBJECT_URI_OVERCLOCK_ADVANCED);
                Console.WriteLine("An instance of OverclockAdvancedControlWrapper type is published at {0}.", objRef.URI);
                bResult = true;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Called in task A after the Advanced module and before QuickBoost; its wrapper is one of
        /// the two passed to the QuickBoostControlWrapper constructor.
        /// </summary>
        private bool InitOverlockBasicModule()
        {
            bool bResult = false;

            if (m_overclockBasicMgr != null)
            {
                bResult = true;
                return bResult;
            }

            if (m_ipcServer == null)
            {
                return bResult;
            }

            try
            {
                m_overclockBasicMgr = new OverclockBasicControlWrapper();
                ObjRef objRef = RemotingServices.Marshal(m_overclockBasicMgr, STR_OBJECT_URI_OVERCLOCK_BASIC);
                Console.WriteLine("An instance of OverclockBasicControlWrapper type is published at {0}.", objRef.URI);
                bResult = true;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }


        /// <summary>
        /// Builds the wrapper without the Basic and Advanced objects; the start path calls
        /// InitQuickBoostModuleEx instead.
        /// </summary>
        private bool InitQuickBoostModule()
        {
            bool bResult = false;

            if (m_quickBoostMgr != null)
            {
                bResult = true;
                return bResult;
            }

            if (m_ipcServer == null)
            {
                return bResult;
            }

            try
            {
                m_quickBoostMgr = new QuickBoostControlWrapper();
                ObjRef objRef = RemotingServices.Marshal(m_quickBoostMgr, STR_OBJECT_URI_QUICKBOOST);
                Console.WriteLine("An instance of QuickBoostControlWrapper type is published at {0}.", objRef.URI);
                bResult = true;

                m_quickBoostMgr.LevelChanged += new QuickBoostLevelChangedEventHandler(QuickBoostControl_LevelChanged);
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        private bool InitQuickBoostModuleEx()
        {
            bool bResult = false;

            if (m_quickBoostMgr != null)
            {
                bResult = true;
                return bResult;
            }

            if (m_ipcServer == null)
            {
                return bResult;
            }

            try
            {
                // Either field may be null if its Init method failed earlier in task A; the
                // wrapper is built with whatever is set.
                m_quickBoostMgr = new QuickBoostControlWrapper(m_overclockBasicMgr, m_overclockAdvancedMgr);
                ObjRef objRef = RemotingServices.Marshal(m_quickBoostMgr, STR_OBJECT_URI_QUICKBOOST);
                Console.WriteLine("An instance of QuickBoostControlWrapper type is published at {0}.", objRef.URI);
                bResult = true;

                // From here on, each LevelChanged raised by this wrapper triggers the refresh and
                // button-mode work in AsynQuickBoostControl_LevelChanged.
                m_quickBoostMgr.LevelChanged += new QuickBoostLevelChangedEventHandler(QuickBoostControl_LevelChanged);
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        private void FreeQuickBoostModule()
        {
            if (m_quickBoostMgr == null)
            {
                return;
            }

            // A new delegate instance still removes the earlier subscription, because delegates
            // compare equal when target and method match.
            m_quickBoostMgr.LevelChanged -= new QuickBoostLevelChangedEventHandler(QuickBoostControl_LevelChanged);
        }

        /// <summary>
        /// Runs first in task B; unlike the PowerProtection wrapper published after it, this
        /// wrapper is neither cleared on resume nor refreshed on level changes.
        /// </summary>
        private bool InitMemoryTimingModule()
        {
            bool bResult = false;

            if (m_memoryTimingMgr != null)
            {
                bResult = true;
                return bResult;
            }

            if (m_ipcServer == null)
            {
                return bResult;
            }

            try
            {
                m_memoryTimingMgr = new MemoryTimingControlWrapper();
                ObjRef objRef = RemotingServices.Marshal(m_memoryTimingMgr, STR_OBJECT_URI_MEMORYTIMING);
                Console.WriteLine("An instance of MemoryTimingControlWrapper type is published at {0}.", objRef.URI);
                bResult = true;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Its wrapper is cleared by ClearData4OverclockObjects on resume and refreshed on every
        /// QuickBoost level change.
        /// </summary>
        private bool InitPowerProtectionModule()
        {
            bool bResult = false;

            if (m_powerProtectionMgr != null)
            {
                bResult = true;
                return bResult;
            }

            if (m_ipcServer == null)
            {
                return bResult;
            }

            try
            {
                m_powerProtectionMgr = new PowerProtectionControlWrapper();
                ObjRef objRef = RemotingServices.Marshal(m_powerProtectionMgr, STR_OBJECT_URI_POWER_PROTECTION);
                Console.WriteLine("An instance of PowerProtectionControlWrapper type is published at {0}.", objRef.URI);
                bResult = true;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Runs in the fan and monitoring task; as with every module there, a failure is only
        /// logged and the task goes on to the next module.
        /// </summary>
        private bool InitFanControlModule()
        {
            bool bResult = false;

            if (m_fanManager != null)
            {
                bResult = true;
                return bResult;
            }

            if (m_ipcServer == null)
            {
                return bResult;
            }

            try
            {
                m_fanManager = new FanControlWrapper();
                ObjRef objRef = RemotingServices.Marshal(m_fanManager, STR_OBJECT_URI_FAN_CONTROL);
                Console.WriteLine("An instance of FanControlWrapper type is published at {0}.", objRef.URI);
                bResult = true;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        private bool InitSmartGuardianFanControlModule()
        {
            bool bResult = false;

            if (m_smartGuardianFanManager != null)
            {
                bResult = true;
                return bResult;
            }

            if (m_ipcServer == null)
            {
                return bResult;
            }

            try
            {
                m_smartGuardianFanManager = new SmartGuardianFanControlWrapper();
                ObjRef objRef = RemotingServices.Marshal(m_smartGuardianFanManager, STR_OBJECT_URI_SMART_GUARDIAN_FAN_CONTROL);
                Console.WriteLine("An instance of SmartGuardianFanControlWrapper type is published at {0}.", objRef.URI);
                bResult = true;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Called directly by the parameterless HandleAsyncOnStartEx6 before any task starts, so
        /// CheckInitialize4EasyTuneObjects can read its HealthNumber.
        /// </summary>
        private bool InitFanSwitchControlModule()
        {
            bool bResult = false;

            if (m_fanSwitchMgr != null)
            {
                bResult = true;
                return bResult;
            }

            if (m_ipcServer == null)
            {
                return bResult;
            }

            try
            {
                m_fanSwitchMgr = new FanSwitchControlWrapper();
                ObjRef objRef = RemotingServices.Marshal(m_fanSwitchMgr, STR_OBJECT_URI_FAN_SWITCH_CONTROL);
                Console.WriteLine("An instance of FanSwitchControlWrapper type is published at {0}.", objRef.URI);
                bResult = true;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Published before the engine service process and the tasks; the caller ignores its
        /// result.
        /// </summary>
        private bool InitSmartFanEmbeddedControlSwitchModule()
        {
            bool bResult = false;

            if (m_smartFanEmbeddedControlSwitch != null)
            {
                bResult = true;
                return bResult;
            }

            if (m_ipcServer == null)
            {
                return bResult;
            }

            try
            {
                m_smartFanEmbeddedControlSwitch = new SmartFanEmbeddedControlSwitchWrapper();
                ObjRef objRef = RemotingServices.Marshal(m_smartFanEmbeddedControlSwitch, STR_OBJECT_URI_SMART_FAN_EMBEDDED_CONTROL_SWITCH);
                Console.WriteLine("An instance of SmartFanEmbeddedControlSwitchWrapper type is published at {0}.", objRef.URI);
                bResult = true;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Nothing in this service refreshes or clears this wrapper after it is published; it stays
        /// referenced until the process ends.
        /// </summary>
        private bool InitHardwareMonitorModule()
        {
            bool bResult = false;

            if (m_hardwareMonitorMgr != null)
            {
                bResult = true;
                return bResult;
            }

            if (m_ipcServer == null)
            {
                return bResult;
            }

            try
            {
                m_hardwareMonitorMgr = new HardwareMonitorControlWrapper();
                ObjRef objRef = RemotingServices.Marshal(m_hardwareMonitorMgr, STR_OBJECT_URI_HARDWARE_MONITOR);
                Console.WriteLine("An instance of HardwareMonitorControlWrapper type is published at {0}.", objRef.URI);
                bResult = true;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Runs first in the fan and monitoring task; its time is the first module line in that
        /// task's log text.
        /// </summary>
        private bool InitSystemInfoModule()
        {
            bool bResult = false;

            if (m_systemInfoMgr != null)
            {
                bResult = true;
                return bResult;
            }

            if (m_ipcServer == null)
            {
                return bResult;
            }

            try
            {
                m_systemInfoMgr = new SystemInfoControlWrapper();
                ObjRef objRef = RemotingServices.Marshal(m_systemInfoMgr, STR_OBJECT_URI_SYSTEM_INFO);
                Console.WriteLine("An instance of SystemInfoControlWrapper type is published at {0}.", objRef.URI);
                bResult = true;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        private bool InitPowerSupplyManagementModule()
        {
            bool bResult = false;

            if (m_powerSupplyMgr != null)
            {
                bResult = true;
                return bResult;
            }

            if (m_ipcServer == null)
            {
                return bResult;
            }

            try
            {
                m_powerSupplyMgr = new PowerSupplyManagementWrapper();
                ObjRef objRef = RemotingServices.Marshal(m_powerSupplyMgr, STR_OBJECT_URI_POWER_SUPPLY_MANAGEMENT);
                Console.WriteLine("An instance of PowerSupplyManagementWrapper type is published at {0}.", objRef.URI);
                bResult = true;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        private bool InitAutoFanStopManagementModule()
        {
            bool bResult = false;

            if (m_autoFanStopManager != null)
            {
                bResult = true;
                return bResult;
            }

            if (m_ipcServer == null)
            {
                return bResult;
            }

            try
            {
                m_autoFanStopManager = new AutoFanStopManagementWrapper();
                ObjRef objRef = RemotingServices.Marshal(m_autoFanStopManager, STR_OBJECT_URI_ZERO_RPM_FAN_MODE_MANAGEMENT);
                Console.WriteLine("An instance of AutoFanStopManagementWrapper type is published at {0}.", objRef.URI);
                bResult = true;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        private bool InitHighAmperageFanHeaderManagementModule()
        {
            bool bResult = false;

            if (m_highAmperageFanHeaderManager != null)
            {
                bResult = true;
                return bResult;
            }

            if (m_ipcServer == null)
            {
                return bResult;
            }

            try
            {
                m_highAmperageFanHeaderManager = new HighAmperageFanHeaderManagementWrapper();
                ObjRef objRef = RemotingServices.Marshal(m_highAmperageFanHeaderManager, STR_OBJECT_URI_HIGH_AMP_FAN_HEADER_MANAGEMENT);
                Console.WriteLine("An instance of HighAmperageFanHeaderManagementWrapper type is published at {0}.", objRef.URI);
                bResult = true;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        private bool InitSmartGuardianFanControlCoordinateSystemModule()
        {
            bool bResult = false;

            if (m_smartGuardianFanCoordinateSystemManager != null)
            {
                bResult = true;
                return bResult;
            }

            if (m_ipcServer == null)
            {
                return bResult;
            }

            try
            {
                m_smartGuardianFanCoordinateSystemManager = new SmartGuardianFanControlCoordinateSystemWrapper();
                ObjRef objRef = RemotingServices.Marshal(m_smartGuardianFanCoordinateSystemManager, STR_OBJECT_URI_SMART_GUARDIAN_FAN_CONTROL_COORDINATE_SYSTEM);
                Console.WriteLine("An instance of SmartGuardianFanControlCoordinateSystemWrapper type is published at {0}.", objRef.URI);
                bResult = true;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Links a SmartBoostOperation to the QuickBoost wrapper; when QuickBoost was never
        /// published it returns false and creates nothing.
        /// </summary>
        private bool InitSmartBoostSyncOperation()
        {
            bool bResult = false;

            if (m_quickBoostMgr == null)
            {
                return bResult;
            }

            try
            {
                m_smartBoostOperator = new SmartBoostOperation(m_quickBoostMgr);

                bResult = true;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }
        #endregion Module Init declaration

        #region EasyTune Remotable object interface event handlers
        /// <summary>
        /// Handles the LevelChanged event of the QuickBoostControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Norrano.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevelChangedEventArgs"/> instance containing the event data.</param>
        private void QuickBoostControl_LevelChanged(object sender, Norrano.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevelChangedEventArgs e)
        {
            // Hands off to the parallel version, which returns only after every refresh task and
            // the button update have finished, so the thread raising LevelChanged is blocked for
            // that time.
            AsynQuickBoostControl_LevelChanged(sender, e);
        }

        /// <summary>
        /// Sequential form of the same work: here a refresh failure stops the button update, unlike
        /// the parallel version, where each step runs on its own.
        /// </summary>
        private void SyncQuickBoostControlLevelChanged(object sender, Norrano.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevelChangedEventArgs e)
        {
            bool bSuccess = false;

            try
            {
                if (m_overclockAdvancedMgr != null)
                {
                    m_overclockAdvancedMgr.Refresh();
                }

                if (m_powerProtectionMgr != null)
                {
                    m_powerProtectionMgr.Refresh();
                }
                bSuccess = true;
            }
            catch
            {
                bSuccess = false;
            }

            if (!bSuccess)
            {
                return;
            }

            bSuccess = InitOverclockButtonManagementObject();
            if (!bSuccess)
            {
                return;
            }

            if (m_overclockButtonManager == null)
            {
                return;
            }

            if (!m_overclockButtonManager.IsSupported)
            {
                return;
            }

            try
            {
                EcoTurboModes mode = EcoTurboModes.Off;

                switch (e.NewLevel)
                {
                    case QuickBoostLevels.Quiet:
                        mode = EcoTurboModes.Eco;
                        break;

                    case QuickBoostLevels.Performance:
                        mode = EcoTurboModes.Turbo;
                        break;

                    case QuickBoostLevels.Auto:
                    case QuickBoostLevels.None:
                    default:
                        mode = EcoTurboModes.Off;
                        break;
                }

                m_overclockButtonManager.WriteMode(mode);
            }

            catch (Exception ex)
            {
                easyTuneEngineServiceEventLog.WriteEntry(ex.ToString(), EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Refreshes the Advanced, PowerProtection and Basic objects and updates the button mode in
        /// four tasks. Each task catches and logs its own exception, so one failure does not stop
        /// the others.
        /// </summary>
        private void AsynQuickBoostControl_LevelChanged(object sender, Norrano.EasyTune.Common.Overclock.QuickBoost.QuickBoostLevelChangedEventArgs e)
        {
            bool bSuccess = false;
            Stopwatch initWatch = Stopwatch.StartNew();
            List<Task> taskLis = new List<Task>();

            Task taskFirst = Task.Factory.StartNew(() =>
            {
                try
                {
                    if (m_overclockAdvancedMgr != null)
                    {
                        m_overclockAdvancedMgr.Refresh();
                    }
                }
                catch (Exception ex)
                {
                    easyTuneEngineServiceEventLog.WriteEntry(ex.ToString(), EventLogEntryType.Warning);
                }
            });
            taskLis.Add(taskFirst);

            Task taskSecond = Task.Factory.StartNew(() =>
            {
                try
                {
                    if (m_powerProtectionMgr != null)
                    {
                        m_powerProtectionMgr.Refresh();
                    }
                }
                catch (Exception ex)
                {
                    easyTuneEngineServiceEventLog.WriteEntry(ex.ToString(), EventLogEntryType.Warning);
                }
            });
            taskLis.Add(taskSecond);

            Task taskThird = Task.Factory.StartNew(() =>
            {
                try
                {
                    if (m_overclockBasicMgr != null)
                    {
                        m_overclockBasicMgr.Refresh();
                    }
                }
                catch (Exception ex)
                {
                    easyTuneEngineServiceEventLog.WriteEntry(ex.ToString(), EventLogEntryType.Warning);
                }
            });
            taskLis.Add(taskThird);

            Task taskFourth = Task.Factory.StartNew(() =>
            {
                try
                {
                    // The button manager is created on the first level change. If detection fails
                    // or finds no supported method, the field stays null and detection is tried
                    // again on the next change.
                    bSuccess = InitOverclockButtonManagementObject();
                    if (!bSuccess)
                    {
                        return;
                    }

                    if (m_overclockButtonManager == null)
                    {
                        return;
                    }

                    // A manager whose IsSupported is false is kept but never written to.
                    if (!m_overclockButtonManager.IsSupported)
                    {
                        return;
                    }

                    EcoTurboModes mode = EcoTurboModes.Off;

                    // Quiet maps to Eco and Performance to Turbo; Auto, None and any other level
                    // turn the buttons Off. For example, a change to Performance writes
                    // EcoTurboModes.Turbo.
                    switch (e.NewLevel)
                    {
                        case QuickBoostLevels.Quiet:
                            mode = EcoTurboModes.Eco;
                            break;

                        case QuickBoostLevels.Performance:
                            mode = EcoTurboModes.Turbo;
                            break;

                        case QuickBoostLevels.Auto:
                        case QuickBoostLevels.None:
                        default:
                            mode = EcoTurboModes.Off;
                            break;
                    }

                    m_overclockButtonManager.WriteMode(mode);
                }
                catch (Exception ex)
                {
                    easyTuneEngineServiceEventLog.WriteEntry(ex.ToString(), EventLogEntryType.Warning);
                }
            });
            taskLis.Add(taskFourth);

            // Wait blocks until all four tasks have ended; the continuation only writes the
            // elapsed time to the debug console.
            Task.Factory.ContinueWhenAll(taskLis.ToArray(), (result) =>
            {
                initWatch.Stop();
                DebugConsole.WriteLine(string.Format("ContinueWhenAll = {0} ms",
                    initWatch.Elapsed.TotalMilliseconds), EventLogEntryType.Information);
            }).Wait();
        }

        #endregion EasyTune Remotable object interface event handlers

        #region Private methods
        /// <summary>
        /// Keeps the stored hardware record (HardwareAid) in step with the current processor
        /// vendor, signature, default ratios, BIOS version and board model. When the record has to
        /// be created or changed, it writes a different-flag under both registry roots.
        /// </summary>
        private void RefreshHardwareVerificationInfo()
        {
            uint uiProcessorSignature = 0;
            string strProcessorVendor = string.Empty;

            RetriveProcessorSignatureEx(out strProcessorVendor, out uiProcessorSignature);

            // An empty vendor or a zero signature is what RetriveProcessorSignatureEx returns on
            // failure, so the stored record is left untouched.
            if (string.IsNullOrEmpty(strProcessorVendor))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(strProcessorVendor))
            {
                return;
            }

            if (uiProcessorSignature == 0)
            {
                return;
            }

            List<uint> lisProcessorDefaultRatio = new List<uint>();
            // Stays empty for vendors other than Intel and AMD or after a failed table read; the
            // branches below then use the overloads without ratios.
            RetrieveProcessorDefaultRatio(strProcessorVendor, ref lisProcessorDefaultRatio);

            Motherboard motherboard_ = new Motherboard();
            HardwareAid aidFiles = new HardwareAid();
            // First run: the record is created and both flags are written as false, since there is
            // nothing to compare against.
            if (!aidFiles.IsExist())
            {
                if (lisProcessorDefaultRatio.Count > 0)
                {
                    aidFiles.Create(strProcessorVendor, uiProcessorSignature, motherboard_.BiosVersion,
                        motherboard_.Model, lisProcessorDefaultRatio.ToArray());
                }
                else
                {
                    aidFiles.Create(strProcessorVendor, uiProcessorSignature, motherboard_.BiosVersion,
                        motherboard_.Model);
                }
                aidFiles.WriteDifferent(REG_SUBKEY_DEFAULT_ROOT_FOLDER_EASYTUNE, false);
                aidFiles.WriteDifferent(REG_SUBKEY_DEFAULT_ROOT_FOLDER_SIV, false);
                return;
            }

            // A board model change rewrites the record and sets both flags true without comparing
            // processor or BIOS values.
            if (aidFiles.IsModelDifferent(motherboard_.Model))
            {
                aidFiles.Write(strProcessorVendor, uiProcessorSignature, motherboard_.BiosVersion,
                    motherboard_.Model, lisProcessorDefaultRatio.ToArray());
                aidFiles.WriteDifferent(REG_SUBKEY_DEFAULT_ROOT_FOLDER_EASYTUNE, true);
                aidFiles.WriteDifferent(REG_SUBKEY_DEFAULT_ROOT_FOLDER_SIV, true);
                return;
            }

            // Ratios take part in the comparison only when some were read. For example, after a
            // BIOS update on the same board with the same processor, IsDifferent sees the new
            // BiosVersion, so the record is rewritten and both flags set true. When nothing
            // differs no flag is written, so an earlier true stays as it was.
            if (lisProcessorDefaultRatio.Count > 0)
            {
                if (aidFiles.IsDifferent(uiProcessorSignature, motherboard_.BiosVersion,
                    motherboard_.Model, lisProcessorDefaultRatio.ToArray()))
                {
                    aidFiles.Write(strProcessorVendor, uiProcessorSignature, motherboard_.BiosVersion,
                        motherboard_.Model, lisProcessorDefaultRatio.ToArray());
                    aidFiles.WriteDifferent(REG_SUBKEY_DEFAULT_ROOT_FOLDER_EASYTUNE, true);
                    aidFiles.WriteDifferent(REG_SUBKEY_DEFAULT_ROOT_FOLDER_SIV, true);
                    return;
                }
            }
            else
            {
                if (aidFiles.IsDifferent(uiProcessorSignature, motherboard_.BiosVersion,
                    motherboard_.Model))
                {
                    aidFiles.Write(strProcessorVendor, uiProcessorSignature, motherboard_.BiosVersion,
                        motherboard_.Model);
                    aidFiles.WriteDifferent(REG_SUBKEY_DEFAULT_ROOT_FOLDER_EASYTUNE, true);
                    aidFiles.WriteDifferent(REG_SUBKEY_DEFAULT_ROOT_FOLDER_SIV, true);
                    return;
                }
            }
        }

        /// <summary>
        /// Marked Obsolete with error set to true, so any call to it fails to compile;
        /// RetriveProcessorSignatureEx is the one used.
        /// </summary>
        [Obsolete("This method is obsolete.", true)]
        private void RetriveProcessorSignature(out string pProcessorVendor, out uint pProcessorSignature)
        {
            pProcessorVendor = string.Empty;
            pProcessorSignature = 0;

            try
            {
                GenericCPU processor_ = new GenericCPU();
                pProcessorVendor = processor_.Vendor.ToString();
                pProcessorSignature = processor_.ProcessorSignature;
            }
            catch
            {
                pProcessorVendor = string.Empty;
                pProcessorSignature = 0;
            }
        }

        /// <summary>
        /// The vendor is returned as the ProcessorVendors name, for example ProcessorVendors.AMD
        /// becomes "AMD", which RetrieveProcessorDefaultRatio matches case-insensitively against
        /// "amd". On any exception both outs are reset to empty and 0.
        /// </summary>
        private void RetriveProcessorSignatureEx(out string pProcessorVendor, out uint pProcessorSignature)
        {
            ProcessorVendors vendor = ProcessorVendors.Intel;

            pProcessorVendor = string.Empty;
            pProcessorSignature = 0;

            try
            {
                ProcessorInterpretor.GetManuature(out vendor, out pProcessorSignature);
                pProcessorVendor = vendor.ToString();
            }
            catch
            {
                pProcessorVendor = string.Empty;
                pProcessorSignature = 0;
            }
        }

        /// <summary>
        /// Empties the caller's list, then fills it from the vendor's tuning tables; vendors other
        /// than Intel and AMD leave it empty.
        /// </summary>
        private void RetrieveProcessorDefaultRatio(string processorVendor, ref List<uint> pProcessorDefaultRatioList)
        {
            if (string.IsNullOrEmpty(processorVendor))
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(processorVendor))
            {
                return;
            }

            if (pProcessorDefaultRatioList.Count > 0)
            {
                pProcessorDefaultRatioList.Clear();
            }

            if (string.Compare(processorVendor, STR_CPU_VENDOR_INTEL, true, CultureInfo.InvariantCulture) == 0)
            {
                RetrieveProcessorDefaultRatio4Intel(ref pProcessorDefaultRatioList);
            }
            else if (string.Compare(processorVendor, STR_CPU_VENDOR_AMD, true, CultureInfo.InvariantCulture) == 0)
            {
                RetrieveProcessorDefaultRatio4Amd(ref pProcessorDefaultRatioList);
            }
        }

        private void RetrieveProcessorDefaultRatio4Intel(ref List<uint> pProcessorDefaultRatioList)
        {
            EasySetupTableManagement easySetupTableManagement_ = null;
            List<TuningConfigData> tuningConfigDataList_ = null;

            if (pProcessorDefaultRatioList.Count > 0)
            {
                pProcessorDefaultRatioList.Clear();
            }

            try
            {
                // Reads the Cpu tuning table from the shared EasySetupTableManagement instance and
                // keeps the default value of each Ratio entry, cast to uint, in table order.
                easySetupTableManagement_ = EasySetupTableManagement.Instance;
                tuningConfigDataList_ = new List<TuningConfigData>();
                easySetupTableManagement_.GetData(EasySetupControlTypes.Cpu, ref tuningConfigDataList_);
                if (tuningConfigDataList_.Count == 0)
                {
                    return;
                }

                foreach (TuningConfigData item in tuningConfigDataList_)
                {
                    if (item.Type == TuningConfigDataType.Ratio)
                    {
                        pProcessorDefaultRatioList.Add((uint)item.DefaultValue);
                    }
                }
            }
            catch
            {
                // On failure the list is emptied, so the caller never gets a partial set of
                // ratios.
                if (pProcessorDefaultRatioList.Count > 0)
                {
                    pProcessorDefaultRatioList.Clear();
                }
            }
        }

        /// <summary>
        /// AMD ratios come from two tables: ClockGenerator entries first, then Cpu entries,
        /// appended to one list in that order.
        /// </summary>
        private void RetrieveProcessorDefaultRatio4Amd(ref List<uint> pProcessorDefaultRatioList)
        {
            List<TuningConfigData> tuningConfigDataList_ = null;
            EasySetupTableManagement easySetupTableManagement_ = null;

            if (pProcessorDefaultRatioList.Count > 0)
            {
                pProcessorDefaultRatioList.Clear();
            }

            try
            {
                easySetupTableManagement_ = EasySetupTableManagement.Instance;
                tuningConfigDataList_ = new List<TuningConfigData>();
                easySetupTableManagement_.GetData(EasySetupControlTypes.ClockGenerator, ref tuningConfigDataList_);
                if (tuningConfigDataList_.Count > 0)
                {
                    foreach (TuningConfigData item in tuningConfigDataList_)
                    {
                        if (item.Type == TuningConfigDataType.Ratio)
                        {
                            pProcessorDefaultRatioList.Add((uint)item.DefaultValue);
                        }
                    }
                }

                // Emptied before reuse so the second loop sees only the Cpu query's entries, even
                // if GetData adds to the list instead of replacing it.
                if (tuningConfigDataList_.Count > 0)
                {
                    tuningConfigDataList_.Clear();
                }
                easySetupTableManagement_.GetData(EasySetupControlTypes.Cpu, ref tuningConfigDataList_);
                if (tuningConfigDataList_.Count > 0)
                {
                    foreach (TuningConfigData item in tuningConfigDataList_)
                    {
                        if (item.Type == TuningConfigDataType.Ratio)
                        {
                            pProcessorDefaultRatioList.Add((uint)item.DefaultValue);
                        }
                    }
                }
            }
            catch
            {
                if (pProcessorDefaultRatioList.Count > 0)
                {
                    pProcessorDefaultRatioList.Clear();
                }
            }
        }

        private bool RegisterIPCServer()
        {
            bool result_ = false;

            try
            {
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                // Low limits which types the binary formatter will deserialize from clients; for
                // example, client-supplied delegates and references to client objects are
                // rejected, so clients can't subscribe to the published objects' events from
                // another process.
                serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
                BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
                // The Administrators group is resolved from its well-known SID instead of a fixed
                // name, so the account name is right on localized Windows, where the group has
                // another name.
                NTAccount administrators = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinAdministratorsSid, null).Translate(typeof(System.Security.Principal.NTAccount)) as NTAccount;
                Dictionary<string, string> properties = new Dictionary<string, string>();
                // authorizedGroup limits which accounts may connect to the pipe to members of this
                // group.
                properties.Add(STR_IPC_KEY_AUTHORIZED_GROUP, administrators.Value);
                properties.Add(STR_IPC_KEY_PORT_NAME, STR_IPC_PORT_NAME);
                properties.Add(STR_IPC_KEY_EXCLUSIVE_ADDRESS_USE, STR_IPC_VALUE_FALSE);
                // "name" is the channel's registration name; ChannelServices refuses a second
                // channel registered under the same name.
                properties.Add(STR_IPC_KEY_NAME, STR_IPC_VALUE_NAME);
                m_ipcServer = new IpcChannel(properties, clientProvider, serverProvider);
                // Registration makes the channel listen; it has to come before any
                // RemotingServices.Marshal call, which the Init methods ensure by checking
                // m_ipcServer.
                ChannelServices.RegisterChannel(m_ipcServer, false);
                result_ = true;
            }
            catch
            {
                result_ = false;
            }

            return result_;
        }

        private void UnregisterIPCServer()
        {
            // Setting the field to null makes a second call do nothing and makes every later Init
            // call return false.
            if (m_ipcServer != null)
            {
                ChannelServices.UnregisterChannel(m_ipcServer);
                m_ipcServer = null;
            }
        }
        #endregion Private methods

        #region EasyTuneEngineService methods
        /// <summary>
        /// P/Invoke into the Win32 SetServiceStatus; ServiceStatus is passed by reference, so its
        /// field order must stay the same as the native SERVICE_STATUS layout.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool SetServiceStatus(IntPtr handle, ref ServiceStatus serviceStatus);

        /// <summary>
        /// Sends only the state, exit code and wait hint to the SCM; the other ServiceStatus fields
        /// stay zero. The 15000 OnStart passes is a wait hint in milliseconds, 15 seconds.
        /// </summary>
        private void ReportStatus(ServiceState dwCurrentState, uint dwWin32ExitCode, uint dwWaitHint)
        {
            ServiceStatus serviceStatus = new ServiceStatus();

            serviceStatus.dwCurrentState = dwCurrentState;
            serviceStatus.dwWin32ExitCode = dwWin32ExitCode;
            serviceStatus.dwWaitHint = dwWaitHint;

            // ServiceHandle is the SCM handle ServiceBase holds for this service.
            SetServiceStatus(ServiceHandle, ref serviceStatus);
        }
        #endregion EasyTuneEngineService methods



        /// <summary>
        /// Initializes the EngineServiceProcess module.
        /// </summary>
        /// <returns>True if it finished to execute, otherwise false.</returns>
        private bool InitEngineServiceProcess()
        {
            // Same create-and-publish pattern as the module Init methods, under
            // STR_OBJECT_URI_ENGINE_SERVICE_PROCESS.
            bool bResult = false;

            if (m_engineServiceProcessManager != null)
            {
                bResult = true;
                return bResult;
            }

            if (m_ipcServer == null)
            {
                return bResult;
            }

            try
            {
                m_engineServiceProcessManager = new Norrano.Engine.Remoting.ServiceProcess.EngineServiceProcess();
                ObjRef objRef = RemotingServices.Marshal(m_engineServiceProcessManager, STR_OBJECT_URI_ENGINE_SERVICE_PROCESS);
                Console.WriteLine("An instance of EngineServiceProcess type is published at {0}.", objRef.URI);
                bResult = true;
            }
            catch
            {
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Deletes a leftover SPD_Dump.XML from the working directory when spddump.exe is present;
        /// it does not start the tool. Errors are logged with WriteEntry without a type, which
        /// makes them Information entries.
        /// </summary>
        private void HandleThread4SpdDump()
        {
            string spdDumpXmlPath = string.Empty;

            try
            {
                AppProcess spddumpProcess = new AppProcess(STR_EXE_SPDDUMP);
                if (spddumpProcess.Exists == false)
                {
                    return;
                }

                // The current directory is the executable's folder, which OnStart set with
                // ChangeToExeDirectory just before this call.
                spdDumpXmlPath = Path.Combine(WorkingDirectory.GetCurrentDirectory(true), STR_XML_SPDDUMP);
                if (File.Exists(spdDumpXmlPath))
                {
                    File.Delete(spdDumpXmlPath);
                }
            }
            catch (Exception ex)
            {
                easyTuneEngineServiceEventLog.WriteEntry(ex.ToString());
            }
        }

        /// <summary>
        /// Chooses the detection path by processor vendor. For any vendor other than Intel or AMD
        /// it returns true without creating a manager, so the caller stops at its null check.
        /// </summary>
        private bool InitOverclockButtonManagementObject()
        {
            bool bSuccess = false;
            ProcessorVendors vendors = ProcessorVendors.Generic;
            uint signature;
            // This call is outside any try here; an exception goes to the caller, whose task
            // catches and logs it.
            ProcessorInterpretor.GetManuature(out vendors, out signature);
            switch (vendors)
            {
                case ProcessorVendors.Intel:
                    bSuccess = InitOverclockButtonManagementObject4GenericPLatform();
                    break;

                case ProcessorVendors.AMD:
                    bSuccess = InitOverclockButtonManagementObject4AmdPLatform();
                    break;

                default:
                    bSuccess = true;
                    break;
            }

            return bSuccess;
        }

        private bool InitOverclockButtonManagementObject4GenericPLatform()
        {
            bool bSuccess = false;
            ACPIMethodTypes methodType;

            if (m_overclockButtonManager != null)
            {
                bSuccess = true;
                return bSuccess;
            }

            // If the ACPI method type can't be read, false is returned; if it reads as None, true
            // is returned with no manager created.
            bSuccess = ACPIMethodSelection.GetMethodType(out methodType);
            if (!bSuccess)
            {
                return bSuccess;
            }

            if (methodType == ACPIMethodTypes.None)
            {
                return bSuccess;
            }

            try
            {
                // StandardA gets the OC-panel manager and StandardB the plain button manager.
                switch (methodType)
                {
                    case ACPIMethodTypes.StandardA:
                        m_overclockButtonManager = new EcoTurboButtonsOCPanelManagement();
                        break;

                    case ACPIMethodTypes.StandardB:
                        m_overclockButtonManager = new EcoTurboButtonsManagement();
                        break;

                    case ACPIMethodTypes.None:
                    default:
                        m_overclockButtonManager = null;
                        break;
                }

                bSuccess = true;
            }
            catch
            {
                bSuccess = false;
            }

            return bSuccess;
        }

        private bool InitOverclockButtonManagementObject4AmdPLatform()
        {
            bool bSuccess = false;
            ulong groupNumber = 0;
            MotherboardGroupIdentificationBasicDescription stDescription = null;
            AmdMotherboardPlatformSeries stSeries = AmdMotherboardPlatformSeries.RyzenBasedPlatform;

            if (m_overclockButtonManager != null)
            {
                bSuccess = true;
                return bSuccess;
            }

            try
            {
                // A group number of 0 counts as failure; because the field stays null, detection
                // runs again on the next level change.
                EasySmartFanComWrapper.Instance.GetGroupNumber(true, out groupNumber);
                if (groupNumber > 0)
                {
                    MotherboardGroupBasicParser.ToDescription(groupNumber, out stDescription);
                    // Only the two platform series tested below, and only when the ACPI OC-panel
                    // method is present, get a manager; other series still return true with none,
                    // so no mode is written.
                    stSeries = AmdMotherboardGroupParser.To(stDescription.PlatformNumber);
                    // support eco/turbo button
                    if ((stSeries == AmdMotherboardPlatformSeries.RyzenBasedPlatform) ||
                        (stSeries == AmdMotherboardPlatformSeries.Threadripper))
                    {
                        if (ACPIMethodSelection.IsOCPanelMethod())
                        {
                            m_overclockButtonManager = new EcoTurboButtonsOCPanelManagement();
                        }
                    }
                    bSuccess = true;
                }
                else
                {
                    bSuccess = false;
                }
            }
            catch
            {
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Reads the DWORD "Enabled" under REG_COREISOLATION_KEY in HKLM, where any nonzero value
        /// counts as enabled. As a side effect it writes 1 or 0 to REG_ENABLCOREISOLATION under
        /// REG_EASYTUNE_KEY, except when the subkey is missing: then it returns false and writes
        /// nothing.
        /// </summary>
        private bool IsCoreIsolationIsEnabled()
        {
            bool bresult = false;

            RegistryKeyHandle registryKeyHandle = new RegistryKeyHandle(Microsoft.Win32.RegistryView.Default);

            string registryValueName = "Enabled";
            uint registryValueData = 0x00;

            if (!registryKeyHandle.IsSubkeyExist(Microsoft.Win32.RegistryHive.LocalMachine, REG_COREISOLATION_KEY))
            {
                return bresult;
            }

            try
            {
                registryKeyHandle.ReadDwordValue(Microsoft.Win32.RegistryHive.LocalMachine, REG_COREISOLATION_KEY, registryValueName, out registryValueData);
                bresult = (0x00 != registryValueData);

                if (bresult)
                {
                    registryKeyHandle.WriteDwordValue(Microsoft.Win32.RegistryHive.LocalMachine, REG_EASYTUNE_KEY, REG_ENABLCOREISOLATION, 1);
                }
                else
                {
                    registryKeyHandle.WriteDwordValue(Microsoft.Win32.RegistryHive.LocalMachine, REG_EASYTUNE_KEY, REG_ENABLCOREISOLATION, 0);
                }

            }
            catch (Exception)
            {
                // A failed read or write returns false, so on error this test does not keep the
                // overclock objects from being created.
                bresult = false;
            }
            return bresult;
        }
    }
    #endregion class definition
}
