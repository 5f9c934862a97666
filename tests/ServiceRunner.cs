/*
 * Starts the built service as its own mono-service process and gives tests helpers around it. The
 * constructor copies the binaries into a fresh temp folder, starts the process with its own
 * registry and a file-based event log, and waits for the start entry. Dispose sends SIGTERM and
 * removes the folder. Static helpers reach published objects over an IPC client channel, call
 * private members by reflection and put shared board statics back to a known state. The static
 * constructor points this process's registry at RegistryPath, so a service started with that path
 * sees keys the tests write.
 */
namespace EasyTuneEngineService.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Ipc;
    using System.Threading;
    using Norrano.EasyTune.Common.Overclock.QuickBoost;
    using Norrano.EasyTune.Remoting.Overclock;
    using Norrano.Processor;
    using Norrano.SystemManagement;
    using Norrano.WmiAcpi;
    using Norrano.WmiAcpi.Overclock.Management.Buttons;

    /// <summary>Runs the built service under mono-service, the way the README starts it.</summary>
    internal sealed class ServiceRunner : IDisposable
    {
        public static readonly string[] Uris =
        {
            "EasyTune/OverclockAdvanced", "EasyTune/OverclockBasic", "EasyTune/QuickBoost",
            "EasyTune/MemoryTiming", "EasyTune/PowerProtection", "EnvironmentControl/SystemInfo",
            "EnvironmentControl/FanControl", "EnvironmentControl/SmartGuardianFanControl",
            "EnvironmentControl/FanSwitchControl", "EnvironmentControl/SmartFanEmbeddedControlSwitch",
            "EnvironmentControl/HardwareMonitor", "EnvironmentControl/PowerSupplyManagement",
            "EnvironmentControl/AutoFanStopManagement", "EnvironmentControl/HighAmperageFanHeaderManagement",
            "EnvironmentControl/SmartGuardianFanControlCoordinateSystem", "ServiceProcess/EngineServiceProcess",
        };

        /// <summary>The test process's registry: a folder of its own, set before any registry use.</summary>
        public static readonly string RegistryPath = Path.Combine(Path.GetTempPath(), "ets-registry-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// A new GUID per runner keeps each run's binaries, lock file, registry and log apart.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "ets-" + Guid.NewGuid().ToString("N"));
        private readonly Process m_process;

        static ServiceRunner()
        {
            // A static constructor runs before any static member is read or any instance is made,
            // so using ServiceRunner in any way sets this variable first.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryPath);
        }

        /// <summary>Starts the service with the given registry folder, or one of its own.</summary>
        public ServiceRunner(string registryPath = null)
        {
            Directory.CreateDirectory(m_folder);
            foreach (string file in new[] { "EasyTuneEngineService.exe", "Norrano.dll", "libadvapi32.so" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(m_folder, file));
            }

            // --no-daemon keeps mono-service in the foreground, so m_process is the service itself
            // and Dispose can signal its Id; the lock file and working directory both live in the
            // run's folder.
            ProcessStartInfo startInfo = new ProcessStartInfo("mono-service", string.Format(
                "--no-daemon -l:{0}/service.lock -d:{0} {0}/EasyTuneEngineService.exe", m_folder));
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            // Without a path the service gets an empty registry in its own folder; passing
            // RegistryPath lets it read keys this process wrote.
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = registryPath ?? Path.Combine(m_folder, "registry");
            // With local: the Mono event log goes to files under this folder, which EventLog
            // reads.
            startInfo.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + m_folder + "/log";
            m_process = Process.Start(startInfo);
            m_process.BeginOutputReadLine();

            // Polls every 100 ms for up to 300 tries, about 30 seconds; on timeout it returns
            // anyway and log assertions in the test fail.
            for (int i = 0; (i < 300) && !this.EventLog.Contains("OnStart - "); i++)
            {
                Thread.Sleep(100);
            }
        }

        public string EventLog
        {
            get
            {
                string logFolder = Path.Combine(m_folder, "log");
                // Empty until the service creates the log folder, then the text of every .log file
                // below it, joined.
                return !Directory.Exists(logFolder) ? string.Empty : string.Concat(
                    Directory.GetFiles(logFolder, "*.log", SearchOption.AllDirectories).Select(File.ReadAllText));
            }
        }

        /// <summary>A client's proxy for the object published at the URI.</summary>
        public static T Client<T>(string uri)
        {
            // Looked up by name so the channel is registered once per process; registering the
            // same name twice would throw.
            if (ChannelServices.GetChannel("test client") == null)
            {
                ChannelServices.RegisterChannel(new IpcClientChannel("test client", new BinaryClientFormatterSinkProvider()), false);
            }
            // GetObject only builds a proxy, so a stopped or unpublished object fails at the first
            // member call, not here.
            return (T)Activator.GetObject(typeof(T), "ipc://NorranoEngine/" + uri);
        }

        /// <summary>A remote call to the object published at the URI: it answers with its type's name.</summary>
        public static string Call(string uri)
        {
            return Client<MarshalByRefObject>(uri).ToString();
        }

        /// <summary>Sets the board state that the tests change back to the stand-ins' board.</summary>
        public static void ResetBoard()
        {
            ProcessorInterpretor.Vendor = ProcessorVendors.Intel;
            ACPIMethodSelection.MethodType = ACPIMethodTypes.StandardA;
            OverclockButtonManagementBase.Supported = true;
            OverclockButtonManagementBase.BoardModeWriter = null;
            QuickBoostControlWrapper.Supported = true;
            QuickBoostControlWrapper.RealTime = false;
            QuickBoostControlWrapper.AppliedLevel = QuickBoostLevels.Normal;
            QuickBoostGraphicsSynchronization.Level = QuickBoostGraphicsLevels.Normal;
        }

        /// <summary>Calls a member of the service that no client reaches.</summary>
        public static object Invoke(object target, string method, params object[] args)
        {
            try
            {
                // A missing name makes GetMethod return null, so the call throws
                // NullReferenceException.
                return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                // Unwraps reflection's wrapper so tests see the exception the service method
                // threw.
                throw ex.InnerException;
            }
        }

        /// <summary>Stops the service with SIGTERM, as the README does.</summary>
        public void Dispose()
        {
            // Once the process has exited this does nothing, so a second Dispose after an explicit
            // one is harmless.
            if (!m_process.HasExited)
            {
                Process.Start("kill", "-TERM " + m_process.Id).WaitForExit();
                m_process.WaitForExit(20000);
                Directory.Delete(m_folder, true);
            }
        }
    }
}
