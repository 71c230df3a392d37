using System;
using System.Collections.Generic;
using System.Threading;

using VelriRen.Common.Logging;

namespace VelriRen.Common.CircuitBreaker
{
  /// <summary>
  /// Runs run() on a shared worker pool under a timeout and a per-type breaker, and returns
  /// getFallback() when refused, failing or late.
  /// </summary>
  public abstract class CircuitBreakerCommand<T>
  {
    /// <summary>
    /// Statics in a generic class exist once per closed type, so all commands with the same T share
    /// one pool and one breaker map.
    /// </summary>
    private static object lockObj = new object();
    private static readonly object execLock = new object();

    private readonly CircuitBreakerCommandProperties properties;
    private static volatile FixedThreadPool<T> threadPool;
    protected Func<T> protectedFunction;
    protected static Dictionary<Type, CircuitBreaker> circuitBreakers;

    protected CircuitBreaker breaker;
    public CircuitBreaker CircuitBreaker => breaker;

    /// <summary>
    /// Read from the base constructor, before any derived constructor body runs, so it must not
    /// rely on derived fields. Only the first command built for a given T sizes the pool.
    /// </summary>
    protected abstract int maxWorkers { get; }

    /**
     * <summary>
     * Should be overridden to perform the execution of some protected resource.  This function is used
     * to execute the protected resource that could possibly fail.  We use this to wrap with a timeout and
     * circuit breaker.
     * </summary>
     * <returns>Protected resource return type.</returns>
     */
    protected abstract T run();

    /**
     * <summary>
     * If the execution fails in run, the operation times out, or the breaker is in an Open state.  In these
     * conditions a "Fallback" method is used instead if it is implemented.
     * </summary>
     * <returns>Fallback method return type.</returns>
     */
    protected abstract T getFallback();

    /// <summary>
    /// Setup runs under a lock so concurrent first constructions build the pool and the breaker map
    /// only once.
    /// </summary>
    protected CircuitBreakerCommand(CircuitBreakerCommandProperties properties)
    {
      this.properties = properties;

      lock(lockObj)
      {
        if (threadPool == null)
        {
          threadPool = new FixedThreadPool<T>(maxWorkers);
          threadPool.Initialize();
        }

        if (circuitBreakers == null)
        {
          circuitBreakers = new Dictionary<Type, CircuitBreaker>();
        }

        if (breaker == null)
        {
          breaker = new CircuitBreaker(properties);
        }

        if (!circuitBreakers.ContainsKey(GetType()))
        {
          // One breaker per concrete command type, shared by all its instances, so failures in one
          // instance count against all of them.
          circuitBreakers[GetType()] = new CircuitBreaker(properties);
        }

        breaker = circuitBreakers[GetType()];
      }
    }

    /**
     * <summary>
     * This function is used to execute the run() function in a protected way.  Is makes all of the calls
     * to guard the resource with Circuit Breakers and optional Fallback operation, and timeouts.
     * </summary>
     * <returns>The result of the `run`` or `fallback` function cast to type T.</returns>
     */
    public T Execute()
    {
      T returnValue = default(T);
      var handle = new AutoResetEvent(false);
      Exception errorThrown = null;
      bool executionCompleted = false;
      bool timedOut = false;
      // Identifies this call, so the breaker can tell the half-open probe's success from others.
      var executionId = new Random().NextDouble();

      // Function if run() execution was a success
      Action<T> success = delegate (T t)
       {
         // The shared execLock orders these callbacks against the timeout check, so a call counts
         // as completed or timed out, never both.
         lock (execLock)
         {
           if (!timedOut)
           {
             returnValue = t;
             breaker.MarkSuccess(executionId);
             executionCompleted = true;
             handle.Set();
           }
         }
       };

      // Function if run() execution throws an exception
      Action<Exception> failure = delegate (Exception e)
       {
         lock (execLock)
         {
           if (!timedOut)
           {
             errorThrown = e;
             breaker.MarkFailure(executionId);
             executionCompleted = true;
             handle.Set();
           }
         }
       };

      if (breaker.AllowRequest(executionId))
      {
        // Run the run() function on the FixedThreadPool
        var result = threadPool.RunTask(run, success, failure);
        // No idle worker. This counts as a failure, and the fallback returns without waiting.
        if(!result)
        {
          breaker.MarkFailure(executionId);
          return getFallback();
        }

        // Handle timing out
        handle.WaitOne(TimeSpan.FromMilliseconds(properties.TimeoutMilliseconds));
        // Deciding under the lock settles the race with the callbacks. A result arriving later
        // sees timedOut and is discarded unmarked. The worker stays busy until run() returns.
        lock(execLock)
        {
          if(!executionCompleted)
          {
            timedOut = true;
            breaker.MarkTimeout(executionId);
            return getFallback();
          }
        }

        // Handle exceptions thrown in run() result
        if (errorThrown != null)
        {
          // Only BadRequestException reaches the caller. It was still marked as a failure above.
          if (errorThrown is BadRequestException)
          {
            throw errorThrown;
          }
          else
          {
            return getFallback();
          }
        }

        // If no excpetions, handle the "success" execution
        return returnValue;
      }
      else
      {
        // Refused by the breaker. This is counted as a fallback, not a failure.
        breaker.MarkFallback(executionId);
        return getFallback();
      }
    }
  }
}
