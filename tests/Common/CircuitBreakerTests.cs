/*
 * Tests a circuit-breaker command and its breaker. Execute should give the result, a fallback or a
 * rethrown bad request. The breaker should open once failures or timeouts reach the failure
 * percentage, then let one half-open request through after the wait, and forget failures older
 * than all its windows. The command tests go through Execute and count real runs. The breaker
 * tests drive a CircuitBreaker directly with MarkFailure, MarkSuccess and AllowRequest.
 */
using System;
using System.Reflection;
using System.Threading;
using VelriRen.Common.CircuitBreaker;
using Xunit;

namespace VelriRen.Tests.Common
{
    public class CircuitBreakerTests
    {
        /// <summary>
        /// A guarded command; each TBreaker has a circuit breaker of its own.
        /// </summary>
        private class Command<TBreaker> : CircuitBreakerCommand<string>
        {
            public Func<string> Work;
            public int Runs;

            /// <summary>
            /// With the default volume of 100 requests the breaker cannot open within a test's few
            /// calls, so the opening tests pass 2. The 300 ms timeout and the 1 s half-open wait
            /// decide the sleeps used below.
            /// </summary>
            public Command(Func<string> work, int minimumRequestVolume = 100)
                : base(new CircuitBreakerCommandProperties
                {
                    NumWindows = 10,
                    MillisecondsPerWindow = 1000,
                    FailurePercentage = 50,
                    MinimumRequestVolume = minimumRequestVolume,
                    SecondsBetweenHalfOpenState = 1,
                    TimeoutMilliseconds = 300,
                })
            {
                Work = work;
                // the pool's workers never stop: make them background threads so that the test run can end
                var pool = typeof(CircuitBreakerCommand<string>).GetField("threadPool", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // These names must match private fields of CircuitBreakerCommand and its pool; if
                // either is renamed, GetField gives null and every Command constructor throws.
                foreach (var worker in (Thread[])pool.GetType().GetField("threads", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pool))
                {
                    worker.IsBackground = true;
                }
            }

            protected override int maxWorkers => 4;

            protected override string run()
            {
                // Counted atomically because the work may run on the pool's worker threads; Runs
                // tells whether Execute reached the work or went straight to the fallback.
                Interlocked.Increment(ref Runs);
                return Work();
            }

            protected override string getFallback() => "fallback";
        }

        /// <summary>
        /// Marker types only: with a type of its own, each test's failures cannot open the breaker
        /// that another test uses.
        /// </summary>
        private class Results { }
        private class Opening { }
        private class TimingOut { }

        [Fact]
        public void ExecuteAnswersTheResultOrTheFallback()
        {
            Assert.Equal("result", new Command<Results>(() => "result").Execute());
            Assert.Equal("fallback", new Command<Results>(() => { throw new InvalidOperationException(); }).Execute());
            // Sleeping 1000 ms exceeds the 300 ms timeout, so the late result is dropped for the
            // fallback.
            Assert.Equal("fallback", new Command<Results>(() => { Thread.Sleep(1000); return "late"; }).Execute());
            // A BadRequestException is rethrown to the caller instead of being replaced by the
            // fallback.
            Assert.Throws<BadRequestException>(() => new Command<Results>(() => { throw new BadRequestException(); }).Execute());
        }

        [Fact]
        public void AfterTheFailurePercentageItOpensThenHalfOpensForOneRequest()
        {
            // Three failures against a minimum volume of 2 give a failure rate of 100%, which is
            // at least the 50% needed, so the breaker opens.
            var command = new Command<Opening>(() => { throw new InvalidOperationException(); }, minimumRequestVolume: 2);
            for (var i = 0; i < 3; i++)
            {
                Assert.Equal("fallback", command.Execute());
            }
            Assert.True(command.CircuitBreaker.IsOpen());

            command.Work = () => "result";
            // While it is open the work is not run, so Runs stays at 3.
            Assert.Equal("fallback", command.Execute());
            Assert.Equal(3, command.Runs);

            // 1300 ms is past the 1 s half-open wait, so one probe runs; its success closes the
            // breaker and clears the failure count.
            Thread.Sleep(1300);
            Assert.Equal("result", command.Execute());
            Assert.Equal(4, command.Runs);
            Assert.False(command.CircuitBreaker.IsOpen());
            Assert.Equal(0, command.CircuitBreaker.Metrics.GetTotalFailures());
        }

        [Fact]
        public void TimeoutsAloneOpenIt()
        {
            // Each run takes 400 ms against the 300 ms timeout, so timeouts count as failures even
            // though nothing throws.
            var command = new Command<TimingOut>(() => { Thread.Sleep(400); return "late"; }, minimumRequestVolume: 2);
            for (var i = 0; i < 3; i++)
            {
                Assert.Equal("fallback", command.Execute());
            }
            Assert.True(command.CircuitBreaker.IsOpen());

            Assert.Equal("fallback", command.Execute());
            // The three timed-out runs still counted, because Runs is incremented before the work
            // sleeps; the fourth call never ran.
            Assert.Equal(3, command.Runs);
        }

        /// <summary>
        /// Builds a bare breaker with the same percentage, volume and half-open wait, but no
        /// timeout, and with the window count and length given by the test.
        /// </summary>
        private static CircuitBreaker newBreaker(int numWindows, int millisecondsPerWindow)
        {
            return new CircuitBreaker(new CircuitBreakerCommandProperties
            {
                NumWindows = numWindows,
                MillisecondsPerWindow = millisecondsPerWindow,
                FailurePercentage = 50,
                MinimumRequestVolume = 2,
                SecondsBetweenHalfOpenState = 1,
            });
        }

        [Fact]
        public void OnlyTheHalfOpenProbesSuccessClosesIt()
        {
            var breaker = newBreaker(10, 1000);
            for (var i = 0; i < 3; i++)
            {
                // Three failures open it, as in the command test.
                breaker.MarkFailure(0.5);
            }
            Thread.Sleep(1300);
            // After the half-open wait one request is let through, marked with 0.9.
            Assert.True(breaker.AllowRequest(0.9));

            // A success marked 0.1, not the probe's 0.9, leaves it open; only the success carrying
            // the probe's value closes it.
            breaker.MarkSuccess(0.1);
            Assert.True(breaker.IsOpen());
            breaker.MarkSuccess(0.9);
            Assert.False(breaker.IsOpen());
        }

        [Fact]
        public void FailuresOlderThanAllItsWindowsNoLongerCount()
        {
            // Two windows of 100 ms span 200 ms.
            var breaker = newBreaker(2, 100);
            breaker.MarkFailure(0.1);
            breaker.MarkFailure(0.2);
            // 350 ms is more than the 200 ms span, so both failures have fallen out of the windows
            // before the success is marked.
            Thread.Sleep(350);

            breaker.MarkSuccess(0.3);
            Assert.False(breaker.IsOpen());
            Assert.Equal(0, breaker.Metrics.GetTotalFailures());
        }
    }
}
