/*
 * Runs submitted functions on a fixed set of dedicated threads, without queueing. Initialize must
 * run once before RunTask, since it creates the per-worker wake events and threads. RunTask claims
 * the first idle slot, stores the function and callbacks there and signals that worker, or returns
 * false at once when every slot is busy. Each worker waits for its signal, runs the function,
 * reports through a callback and then marks itself idle again.
 */
using System;
using System.Threading;

namespace VelriRen.Common.CircuitBreaker
{
  public class FixedThreadPool<T>
  {
    /// <summary>
    /// Static per closed type T, so all pools for the same T share it.
    /// </summary>
    private static readonly object lockObject = new object();

    private Execution[] functions;
    private ExecutorState[] execState;

    private int workerCount;

    private Thread[] threads;
    private AutoResetEvent[] autoResetEvents;
    private bool stopped = false;

    public FixedThreadPool(int workerCount)
    {
      this.workerCount = workerCount;
      functions = new Execution[workerCount];
      execState = new ExecutorState[workerCount];
      autoResetEvents = new AutoResetEvent[workerCount];
      threads = new Thread[workerCount];
    }

    public void Initialize()
    {
      for (int i = 0; i < workerCount; i++)
      {
        var idx = i;
        execState[i] = ExecutorState.Waiting;
        autoResetEvents[i] = new AutoResetEvent(false);
        threads[i] = new Thread(() => executeFunc(idx));
        threads[i].Start();
      }
    }

    public bool RunTask(Func<T> func, Action<T> onSuccess, Action<Exception> onError)
    {
      int idx = -1;
      lock (lockObject)
      {
        for (int i = 0; i < workerCount; i++)
        {
          if (execState[i] == ExecutorState.Waiting)
          {
            idx = i;
            break;
          }
        }

        if (idx == -1)
        {
          return false;
        }

        execState[idx] = ExecutorState.Executing;

        functions[idx] = new Execution()
        {
          Function = func,
          OnSuccess = onSuccess,
          OnFailure = onError
        };
        autoResetEvents[idx].Set();
        return true;
      }
    }

    private void executeFunc(int index)
    {
      while (!stopped)
      {
        autoResetEvents[index].WaitOne();
        try
        {
          var result = functions[index].Function();
          functions[index].OnSuccess(result);
        }
        catch (Exception e)
        {
          // An exception thrown by OnSuccess also lands here, so OnFailure can run after OnSuccess
          // has started.
          functions[index].OnFailure(e);
        }

        lock (lockObject)
        {
          execState[index] = ExecutorState.Waiting;
        }
      }
    }

    private enum ExecutorState { Waiting, Executing }

    private class Execution
    {
      public Func<T> Function { get; set; }
      public Action<T> OnSuccess { get; set; }
      public Action<Exception> OnFailure { get; set; }
    }
  }
}
