/*
 * Checks that automation calls made from the test thread are carried over to the thread that
 * created the platform. HostThread is a SynchronizationContext backed by one dedicated thread that
 * drains a queue. Each test builds the platform inside HostThread.Run, so that context is current
 * while the platform is made. It then calls the automation interface from the xUnit thread and, in
 * event handlers, records which thread ran, whether the automation flag was set and whether the
 * tool automation lock was held.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using torneTec.Common.Automation;
using torneTec.ControlDesk.ReentrancyLib.Sync;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformObjects;
using Xunit;

namespace torneTec.Tests
{
    /// <summary>
    /// The host's thread: runs what is sent to its SynchronizationContext, one item at a time.
    /// </summary>
    internal sealed class HostThread : SynchronizationContext, IDisposable
    {
        /// <summary>
        /// Thread takes items from this queue in order, one at a time, and the drain loop ends once
        /// Dispose has completed the queue and every queued item has run.
        /// </summary>
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        public HostThread()
        {
            // The thread is not a background thread, so a HostThread that is never disposed keeps
            // its loop waiting and the process alive.
            Thread = new Thread(() =>
            {
                // Installed on the worker itself, so code running here that reads
                // SynchronizationContext.Current gets this context.
                SetSynchronizationContext(this);
                foreach (var item in work.GetConsumingEnumerable())
                {
                    item();
                }
            });
            Thread.Start();
        }

        public Thread Thread { get; }

        /// <summary>
        /// Blocks the caller until d has run on Thread. The finally sets done even when d throws,
        /// so the caller is not left waiting. This must be called from another thread: on Thread
        /// itself, the wait would block the only loop that could run the item.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        /// <summary>
        /// Runs func on Thread and hands back its result; result is only read after Send has waited
        /// for the item to finish.
        /// </summary>
        public T Run<T>(Func<T> func)
        {
            T result = default(T);
            Send(_ => result = func(), null);
            return result;
        }

        /// <summary>
        /// Stops taking work: items already queued still run, then the thread exits. A Send after
        /// this throws from Add.
        /// </summary>
        public void Dispose() => work.CompleteAdding();
    }

    public class MarshallingTests
    {
        [Fact]
        public void CommandsRunOnThePlatformThreadWithTheFlagAndTheLock()
        {
            using (var host = new HostThread())
            {
                var platform = host.Run(() => PlatformTests.NewPlatform());
                var seen = new List<string>();
                EventHandler<EventArgs> record = (s, e) =>
                {
                    // The lock is tried from a pool thread because the handler's own thread may be
                    // allowed to enter it again. If the lock is not free within 100 ms, lockFree
                    // is false and the entry reports the lock as held.
                    bool lockFree = Task.Run(() => { using (ReentrancyLock.GetToolautomationLock()) { } }).Wait(100);
                    // Each entry reads "on host thread, automated, lock held", so "True True True"
                    // means all three conditions held.
                    seen.Add($"{Thread.CurrentThread == host.Thread} {AutomationFlag.IsAutomated} {!lockFree}");
                };
                platform.PlatformConnected += record;
                platform.PlatformMeasurementStarted += record;
                platform.PlatformMeasurementStopped += record;
                platform.PlatformOnlineCalibrationStarted += record;
                platform.PlatformOnlineCalibrationStopped += record;
                platform.PlatformDisconnected += record;
                IPmXCPonCANPlatform automation = platform;

                automation.Connect();
                automation.StartMeasurement();
                automation.StopMeasurement();
                automation.StartOnlineCalibration();
                automation.StopOnlineCalibration();
                automation.Disconnect();

                // There is one all-true entry per command. After Disconnect, a start command
                // throws InvalidOperationException, just as on a platform that was never
                // connected.
                Assert.Equal(Enumerable.Repeat("True True True", 6), seen);
                Assert.Throws<InvalidOperationException>(() => automation.StartMeasurement());
            }
        }

        [Fact]
        public void SettingsCallsFromAnotherThreadRunOnThePlatformThread()
        {
            using (var host = new HostThread())
            {
                var platform = host.Run(() => PlatformTests.NewPlatform());
                // Set directly on the xUnit thread, then read back through the interface below.
                platform.Name = "XCP1";
                var threads = new List<Thread>();
                // Records the thread on which every change notification is raised.
                platform.XCPonCANSettings.PropertyChanged += (s, e) => threads.Add(Thread.CurrentThread);
                IPmXCPonCANPlatform automation = platform;
                IPmXCPonCANSettings settings = automation.XCPonCANSettings;
                IPmXCPonCANGeneralSettings general = automation.GeneralSettings;

                Assert.Equal("XCP1", automation.Name);
                settings.MAX_DLC_REQUIRED = true;
                settings.SetDAQIdentifier = true;
                settings.FdMasterFrameFormat = XcpOnCanFrameFormat.CAN_FD;
                settings.MasterIdentifier.Extended = true;
                settings.SlaveIdentifier.Value = 0x7FF;
                Assert.True(settings.MAX_DLC_REQUIRED && settings.SetDAQIdentifier && settings.MasterIdentifier.Extended);
                Assert.Equal(XcpOnCanFrameFormat.CAN_FD, settings.FdMasterFrameFormat);
                Assert.Equal(0x7FF, settings.SlaveIdentifier.Value);
                // 0x3FFFFFFF is above 0x1FFFFFFF, the largest 29-bit CAN id, so the automation
                // interface refuses it for both identifiers.
                Assert.Throws<ArgumentException>(() => settings.MasterIdentifier.Value = 0x3FFFFFFF);
                Assert.Throws<ArgumentException>(() => settings.SlaveIdentifier.Value = 0x3FFFFFFF);
                // Every change notification, including those from writes on the nested identifier
                // objects, ran on the host thread.
                Assert.All(threads, t => Assert.Same(host.Thread, t));
                // Guards against Assert.All passing on an empty list, which it would do if no
                // notification had been raised at all.
                Assert.NotEmpty(threads);

                settings.CANAcknowledge.ACKTimeout = 20;
                Assert.Equal(20, settings.CANAcknowledge.ACKTimeout);
                general.CrossRead = true;
                Assert.True(general.CrossRead);
                Assert.True(general.SupportsResumeOnlineCalibrationBehavior(OnlineCalibrationBehavior.Upload));
            }
        }
    }
}
