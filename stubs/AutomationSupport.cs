// Stand-in for the host's automation support: the invoker that runs automation calls on the
// platform's own thread, the automation flag of a thread and the tool automation lock.
using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace torneTec.Common.Automation
{
    public class STAInvoker
    {
        public delegate T STACallWrapper<T>();
        public delegate void STACallWrapperVoid();
        public delegate void STACallWrapperVoid<T>(T value);

        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private readonly Thread thread = Thread.CurrentThread;

        public bool InvokeRequired
        {
            get { return context != null && Thread.CurrentThread != thread; }
        }

        public T Call<T>(STACallWrapper<T> call)
        {
            T result = default(T);
            Run(() => result = call());
            return result;
        }

        public void Call(STACallWrapperVoid call)
        {
            Run(() => call());
        }

        public void Call<T>(STACallWrapperVoid<T> call, T value)
        {
            Run(() => call(value));
        }

        private void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            context.Send(_ =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                }
            }, null);
            error?.Throw();
        }
    }

    public sealed class AutomationFlag : IDisposable
    {
        [ThreadStatic]
        private static bool automated;

        private readonly bool previous;

        public AutomationFlag(bool automated)
        {
            previous = AutomationFlag.automated;
            AutomationFlag.automated = automated;
        }

        public static bool IsAutomated
        {
            get { return automated; }
        }

        public void Dispose()
        {
            automated = previous;
        }
    }
}

namespace torneTec.ControlDesk.ReentrancyLib.Sync
{
    public sealed class ReentrancyLock : IDisposable
    {
        private static readonly object toolAutomation = new object();

        private ReentrancyLock()
        {
            Monitor.Enter(toolAutomation);
        }

        public static ReentrancyLock GetToolautomationLock()
        {
            return new ReentrancyLock();
        }

        public void Dispose()
        {
            Monitor.Exit(toolAutomation);
        }
    }
}
