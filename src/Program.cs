/*
 * Process entry point that hands one EasyTuneEngineService instance to the Windows service control
 * manager through ServiceBase.Run, which blocks until the service stops.
 */
namespace EasyTuneEngineService
{
    using System.ServiceProcess;
    using System.Runtime.Remoting.Lifetime;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Channels.Ipc;
    using System.Runtime.Remoting.Channels;
    using System.Configuration.Install;
    using Norrano.Engine.Remoting;
    using Norrano.EnvironmentControl;
    using global::EasyTuneEngineService.Preferences;
    using Norrano.EasyTune.Remoting;
    using global::EasyTuneEngineService.Operations;
    using Norrano.ComputerSystemHardware.BIOS.EasyMethods;

    internal static class Program
    {
        /// <summary>
        /// 主要進入點。
        /// </summary>
        private static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new EasyTuneEngineService() });
        }

    }
}
