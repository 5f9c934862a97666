using System.Diagnostics;

namespace EasyTuneEngineService
{
    #region class definition
    partial class EasyTuneEngineService
    {
        #region private member variables
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private EventLog easyTuneEngineServiceEventLog;

        // Enumerate service state to Service Control Manager (SCM)
        internal enum ServiceState : uint
        {
            SERVICE_STOPPED = 0x00000001,
            SERVICE_START_PENDING = 0x00000002,
            SERVICE_STOP_PENDING = 0x00000003,
            SERVICE_RUNNING = 0x00000004,
            SERVICE_CONTINUE_PENDING = 0x00000005,
            SERVICE_PAUSE_PENDING = 0x00000006,
            SERVICE_PAUSED = 0x00000007,
        }
        internal struct ServiceStatus
        {
            public uint dwServiceType;
            public ServiceState dwCurrentState;
            public uint dwControlsAccepted;
            public uint dwWin32ExitCode;
            public uint dwServiceSpecificExitCode;
            public uint dwCheckPoint;
            public uint dwWaitHint;
        }
        #endregion private member variables

        #region component tools
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。コード エディタでこのメソッドを変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.easyTuneEngineServiceEventLog = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.easyTuneEngineServiceEventLog)).BeginInit();
            // 
            // EasyTuneEngineService
            // 
            this.ServiceName = "EasyTuneEngineService";
            ((System.ComponentModel.ISupportInitialize)(this.easyTuneEngineServiceEventLog)).EndInit();

        }
        #endregion component tools
    }
    #endregion class definition
}
