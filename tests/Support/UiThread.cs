using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace VelriRen.Tests.Support
{
    /// <summary>
    /// Mono's WindowsFormsSynchronizationContext posts every continuation to the thread that made the first control
    /// of the process, so the tests make and show every control on this one thread, whose message loop lasts the run.
    /// </summary>
    public static class UiThread
    {
        private static readonly Control invoker;

        static UiThread()
        {
            var ready = new ManualResetEventSlim();
            Control control = null;
            var thread = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                ready.Set();
                // Loops for the rest of the run. The background thread lets the process end.
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Waits until the control exists, since BeginInvoke needs its handle.
            ready.Wait();
            invoker = control;
        }

        /// <summary>
        /// Must not be called on the UI thread itself, because the queued work could not run until
        /// the wait timed out.
        /// </summary>
        public static T Run<T>(Func<T> work)
        {
            var result = default(T);
            Exception error = null;
            var done = new ManualResetEventSlim();
            invoker.BeginInvoke((MethodInvoker)(() =>
            {
                try
                {
                    result = work();
                }
                catch (Exception exception)
                {
                    error = exception;
                }
                done.Set();
            }));
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "the UI thread did not finish in 30 seconds");
            if (error != null)
            {
                // Rethrown on the caller with the original stack trace.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }

        public static void Run(Action work)
        {
            Run(() =>
            {
                work();
                return 0;
            });
        }
    }
}
