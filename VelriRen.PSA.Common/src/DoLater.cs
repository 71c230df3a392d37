#region

using System;
using System.Timers;

#endregion

namespace VelriRen.PSA.Common
{
    /// <summary>
    /// Runs Do once or repeatedly after HowLongFromNow milliseconds on a System.Timers.Timer, so Do
    /// runs on a thread-pool thread, not the caller's.
    /// </summary>
    public class DoLater
    {
        /// <summary>
        ///     Number of milliseconds from now to perform this event
        /// </summary>
        public long HowLongFromNow;

        // Interval is in milliseconds

        /// <summary>
        ///     The actual method to run
        /// </summary>
        public EventHandler Do;

        /// <summary>
        ///     Whether this repeats every interval or occurs just once
        /// </summary>
        public bool Repeat;

        private Timer t;

        public bool IsDone { get; private set; } = false;

        /// <summary>
        /// Only stops the timer and leaves IsDone as it is; does nothing if Go was never called.
        /// </summary>
        public void Cancel()
        {
            if (t == null) return;
            lock (t)
            {
                t.Stop();
            }
        }

        /// <summary>
        ///     Start the DoLater object
        /// </summary>
        /// <exception cref="NullReferenceException">Thrown if Do is null</exception>
        public void Go()
        {
            IsDone = false;
            if (Do == null)
            {
                throw new NullReferenceException("Do must be specified!");
            }

            // Calling Go again drops the previous timer, so only the latest schedule fires.
            t?.Dispose();
            // Throws ArgumentException if HowLongFromNow is zero, negative or above
            // Int32.MaxValue.
            t = new Timer(HowLongFromNow);

            lock (t)
            {
                if (Repeat)
                {
                    // Reset the timer after every Elapsed event by default
                    t.AutoReset = true;
                }

                t.Elapsed += (sender, args) =>
                             {
                                 Do(this, EventArgs.Empty);
                                 // Set after Do returns, so a Do that throws leaves IsDone false.
                                 IsDone = true;

                                 // AutoReset is already true by default, so a one-shot run is
                                 // ended only by this Stop.
                                 if (!Repeat)
                                 {
                                     t.Stop();
                                 }
                             };
                t.Start();
            }
        }
    }
}
