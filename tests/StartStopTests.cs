/*
 * Turns off parallel tests for the whole assembly, because the tests share the IPC port, the
 * registry, the current directory and static board state. The test here starts the service, checks
 * each published object, stops it and expects calls to fail.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace EasyTuneEngineService.Tests
{
    using System;
    using Xunit;

    public class StartStopTests
    {
        [Fact]
        public void StartPublishesEveryObjectAndStopClosesTheChannel()
        {
            using (ServiceRunner service = new ServiceRunner())
            {
                Assert.Contains("OnStart - ", service.EventLog);
                Assert.DoesNotContain("Failed to initial variables", service.EventLog);
                foreach (string uri in ServiceRunner.Uris)
                {
                    // For EasyTune/QuickBoost the expected fragment is .QuickBoost, from the text
                    // after the first slash.
                    Assert.Contains(uri.Substring(uri.IndexOf('/')).Replace('/', '.'), ServiceRunner.Call(uri));
                }

                // The using block's later Dispose then finds the process exited and does nothing.
                service.Dispose();
                Assert.ThrowsAny<Exception>(() => ServiceRunner.Call(ServiceRunner.Uris[0]));
            }
        }
    }
}
