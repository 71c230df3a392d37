/*
 * Tracks one circuit's state and decides whether a call may run. Each outcome report first updates
 * the metrics object. It then raises an event into onEvent under a lock shared by every breaker.
 * onEvent moves Closed to Open once the failure rate is high, Open to HalfOpen when a one-shot
 * timer fires, and HalfOpen back to Open as soon as one request is allowed through. The id of that
 * single trial request is remembered, and only a success reported with that id closes the circuit
 * and clears the metrics.
 */
using System;
using System.Threading;
using VelriRen.Common.Logging;

namespace VelriRen.Common.CircuitBreaker
{
  /*
   * The CircuitBreaker object maintains the state of the Circuit as it transitions from being Open, Closed
   * and Half-Open.
   */

  public class CircuitBreaker
  {
    public enum CircuitEvent { SuccessMark, FailureMark, TimeoutMark, TimerTick, EvaluatedAllowRequest }
    public enum CircuitState {Open, Closed, HalfOpen}
    /// <summary>
    /// Static, so every CircuitBreaker instance serializes its transitions on this one lock.
    /// </summary>
    private static object lockObj = new object();

    private CircuitBreakerMetrics metrics;
    private Timer timer;
    private CircuitState state;
    private CircuitBreakerCommandProperties properties;
    private double halfOpenExecutionId;

    public CircuitBreakerMetrics Metrics => metrics;

    public CircuitBreaker(CircuitBreakerCommandProperties properties)
    {
      this.properties = properties;
      this.state = CircuitState.Closed;
      metrics = new CircuitBreakerMetrics(properties);
    }

    private bool evaluateShouldOpen()
    {
      // Both thresholds are strict. With MinimumRequestVolume 20 and FailurePercentage 50, 21
      // requests with 11 failures give 53 percent and open the circuit, while exactly 20 requests
      // never do.
      if (metrics.GetTotalRequests() > properties.MinimumRequestVolume)
      {
        if (metrics.GetFailurePercentage() > properties.FailurePercentage)
        {
          return true;
        }
      }
      return false;
    }

    private void timerTick(object state)
    {
      lock (lockObj)
      {
        onEvent(CircuitEvent.TimerTick, null);
      }
    }

    private void onEvent(CircuitEvent evt, object info)
    {
      switch(state)
      {
        case CircuitState.Closed:
          // If closed and we get a failure or success or timeout
          if(evt == CircuitEvent.FailureMark || evt == CircuitEvent.SuccessMark || evt == CircuitEvent.TimeoutMark)
          {
            // See if we should open and if we can go to open state
            if (evaluateShouldOpen())
            {
              // If we are, set a timer to go to half open state
              this.timer = new Timer(timerTick, null, properties.SecondsBetweenHalfOpenState * 1000, -1);
              this.state = CircuitState.Open;
            }
          }
        break;
        case CircuitState.Open:
          // Only the timer moves Open to HalfOpen; failures and timeouts reported while Open
          // change nothing here.
          if(evt == CircuitEvent.TimerTick)
          {
            this.state = CircuitState.HalfOpen;
            timer.Dispose();
            timer = null;
            return;
          }
          if (evt == CircuitEvent.SuccessMark)
          {
            // info carries the executionId boxed as a double, and the ids are matched within 0.01
            // rather than exactly. A failed trial leaves the circuit Open until the next timer
            // tick.
            if (Math.Abs((double)info - halfOpenExecutionId) < .01)
            {
              metrics.Reset();
              this.state = CircuitState.Closed;
              timer?.Dispose();
              timer = null;
            }
          }
        break;
        case CircuitState.HalfOpen:
          if(evt == CircuitEvent.EvaluatedAllowRequest)
          {
            this.state = CircuitState.Open;
            // A period of -1 makes the timer fire only once. The next tick is armed again each
            // time a half-open trial is let through.
            this.timer = new Timer(timerTick, null, properties.SecondsBetweenHalfOpenState * 1000, -1);
          }
        break;
      }
    }

    public void MarkFailure(double executionId)
    {
      metrics.ReportFailure();

      lock(lockObj)
      {
        onEvent(CircuitEvent.FailureMark, executionId);
      }
    }

    public void MarkSuccess(double executionId)
    {
      metrics.ReportSuccess();

      lock(lockObj)
      {
        onEvent(CircuitEvent.SuccessMark, executionId);
      }
    }

    public void MarkTimeout(double executionId)
    {
      metrics.ReportTimeout();

      lock(lockObj)
      {
        onEvent(CircuitEvent.TimeoutMark, executionId);
      }
    }

    public void MarkFallback(double executionId)
    {
      metrics.ReportFallback();
    }

    public bool IsOpen()
    {
      lock(lockObj)
      {
        // HalfOpen reports as not open here.
        return this.state == CircuitState.Open;
      }
    }

    public bool AllowRequest(double executionId)
    {
      lock(lockObj)
      {
        var allowed = this.state == CircuitState.Closed || this.state == CircuitState.HalfOpen;
        if(this.state == CircuitState.HalfOpen && allowed)
        {
          halfOpenExecutionId = executionId;
        }
        // The event is raised after the decision, so a HalfOpen grant flips the state to Open
        // before returning true, and later callers are refused.
        onEvent(CircuitEvent.EvaluatedAllowRequest, executionId);
        return allowed;
      }
    }
  }
}
