/*
 * Holds four outcome counters for one time bucket. Increments go through Interlocked so concurrent
 * reporters do not lose counts, while reads, Copy and Reset use plain field access. Copy yields a
 * detached snapshot that later increments on the original do not change.
 */
using System.Threading;

namespace VelriRen.Common.CircuitBreaker
{
  /*
   * The TimeWindow class counts the number of executions according
   * to their results (Success, Failure, Timeout) over a specific time
   * window.
   */

  public class TimeWindow
  {
    private long successCount;
    private long failureCount;
    private long timeoutCount;
    private long fallbackCount;

    public long SuccessCount => successCount;
    public long FailureCount => failureCount;
    public long TimeoutCount => timeoutCount;
    public long FallbackCount => fallbackCount;

    public void IncrementSuccess() => Interlocked.Increment(ref successCount);
    public void IncrementFailure() => Interlocked.Increment(ref failureCount);
    public void IncrementTimeout() => Interlocked.Increment(ref timeoutCount);
    public void IncrementFallback() => Interlocked.Increment(ref fallbackCount);

    public TimeWindow Copy()
    {
      TimeWindow retVal = new TimeWindow();
      retVal.failureCount = failureCount;
      retVal.fallbackCount = fallbackCount;
      retVal.successCount = successCount;
      retVal.timeoutCount = timeoutCount;
      return retVal;
    }

    /// <summary>
    /// Clears the counters in place, so the window stays in whatever list holds it.
    /// </summary>
    public void Reset()
    {
      successCount = 0;
      failureCount = 0;
      timeoutCount = 0;
      fallbackCount = 0;
    }
  }
}
