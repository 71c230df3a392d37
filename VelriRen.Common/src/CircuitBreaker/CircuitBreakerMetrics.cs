/*
 * Keeps success, failure, timeout and fallback counts in a list of at most NumWindows TimeWindow
 * buckets, with every report going to the newest bucket. Each Report call first runs
 * ensureTimeWindow, then increments the newest bucket. ensureTimeWindow starts a fresh bucket for
 * each elapsed MillisecondsPerWindow and drops the oldest when the list is full. The breaker reads
 * the failure percentage and request totals across all buckets. Reset zeroes every bucket without
 * removing any.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelriRen.Common.CircuitBreaker
{
  /*
   * CircuitBreakerMetrics class keeps a running log of the execution of a CircuitBreakerCommand.
   *
   * This class maintains a sliding window of executions as described by [TimeWindow].  Metrics
   * are calculated over all of the time windows kept for the command.
   */

  public class CircuitBreakerMetrics
  {
    /// <summary>
    /// Static, so every metrics instance shares this lock; the nested locks below re-enter it on
    /// the same thread.
    /// </summary>
    private static object lockObj = new object();

    private readonly CircuitBreakerCommandProperties _properties;
    public List<TimeWindow> timeWindows;

    private DateTime? lastWindowStart;
    private TimeWindow lastWindow;

    /// <summary>
    /// Index of the newest window, kept equal to the list count minus one.
    /// </summary>
    private int index = -1;

    public CircuitBreakerMetrics(CircuitBreakerCommandProperties properties)
    {
      _properties = properties;
      timeWindows = new List<TimeWindow>();
    }

    public List<TimeWindow> GetTimeWindows()
    {
      var results = new List<TimeWindow>();
      lock(lockObj)
      {
        foreach(var timeWindow in timeWindows)
        {
          results.Add(timeWindow.Copy());
        }
      }
      return results;
    }

    private void ensureTimeWindow()
    {
      lock(lockObj)
      {
        if (!lastWindowStart.HasValue)
        {
          lastWindowStart = DateTime.UtcNow;
          lastWindow = new TimeWindow();
          timeWindows.Add(lastWindow);
          index++;
        }
        else
        {
          // one window for each span that passed: the empty ones push out as many old windows
          var passed = (DateTime.UtcNow - lastWindowStart.Value).TotalMilliseconds;
          // Example with 1000 ms windows: after 2500 ms, two windows are added. The remaining 500
          // ms is discarded because the start is reset to now. Exactly 1000 ms adds none, since
          // the test is strictly greater.
          for (var added = 0; added < _properties.NumWindows && passed > _properties.MillisecondsPerWindow; added++, passed -= _properties.MillisecondsPerWindow)
          {
            lastWindowStart = DateTime.UtcNow;
            lastWindow = new TimeWindow();
            lock (lockObj)
            {
              timeWindows.Add(lastWindow);
              index++;
            }
            if (index > (_properties.NumWindows - 1))
            {
              lock (lockObj)
              {
                timeWindows.RemoveAt(0);
                index--;
              }
            }
          }
        }
      }
    }

    public void Reset()
    {
      lock(lockObj)
      {
        foreach(var t in timeWindows)
        {
          t.Reset();
        }
      }
    }

    public void ReportSuccess()
    {
      ensureTimeWindow();
      // lastWindow is read outside the lock, while the counter itself is incremented atomically.
      lastWindow.IncrementSuccess();
    }

    public void ReportTimeout()
    {
      ensureTimeWindow();
      lastWindow.IncrementTimeout();
    }

    public void ReportFallback()
    {
      ensureTimeWindow();
      lastWindow.IncrementFallback();
    }

    public void ReportFailure()
    {
      ensureTimeWindow();
      lastWindow.IncrementFailure();
    }

    public int GetFailurePercentage()
    {
      long totSuccess = 0;
      long totFailure = 0;

      lock (lockObj)
      {
        foreach (var window in timeWindows)
        {
          totSuccess += window.SuccessCount;
          // Timeouts count as failures and fallbacks are ignored, so 1 failure, 2 timeouts and 7
          // successes give 30 percent.
          totFailure += window.FailureCount + window.TimeoutCount;
        }
      }

      // With no recorded outcomes the result is 0, which avoids dividing by zero.
      if (totSuccess + totFailure == 0) return 0;

      // Rounded up, so 1 failure out of 3 gives 34 rather than 33.
      return (int)Math.Ceiling((double)totFailure / (totSuccess + totFailure) * 100);
    }

    public long GetTotalRequests()
    {
      lock (lockObj)
      {
        // Fallbacks are left out, matching the denominator of the failure percentage.
        return timeWindows.Sum(t => t.SuccessCount + t.FailureCount + t.TimeoutCount);
      }
    }

    public long GetTotalFailures()
    {
      lock (lockObj)
      {
        return timeWindows.Sum(t => t.FailureCount);
      }
    }

    public long GetTotalSuccesses()
    {
      lock (lockObj)
      {
        return timeWindows.Sum(t => t.SuccessCount);
      }
    }

    public long GetTotalTimeouts()
    {
      lock (lockObj)
      {
        return timeWindows.Sum(t => t.TimeoutCount);
      }
    }
  }
}
