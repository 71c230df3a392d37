namespace VelriRen.Common.CircuitBreaker
{
  /*
   * The CircuitBreakerCommandProperties is a configuration object that sets values for
   * Circuit Breaker properties.
   *
   * [NumWindows] how many time windows to evaluate the circuit breaker over
   * [FailurePercentage] percentage of requests to fail that triggers open operation
   * [MillisecondsPerWindow] how many milliseconds each time window spans
   * [MinimumRequestVolume] the min number of requests within a window needed to analyze
   * [SecondsBetweenHalfOpenState] how long to delay before testing the command again
   * [TimeoutMilliseconds] how many milliseconds the command waits for a response
   */

  public class CircuitBreakerCommandProperties
  {
    /// <summary>
    /// Together with MillisecondsPerWindow this sets the evaluated span; for example, 10 windows of
    /// 1000 ms cover 10 seconds.
    /// </summary>
    public int NumWindows  {get;set;}
    public int MillisecondsPerWindow {get;set;}
    public int FailurePercentage {get;set;}
    public int MinimumRequestVolume {get;set;}
    /// <summary>
    /// This one is in seconds, while the other durations here are in milliseconds.
    /// </summary>
    public int SecondsBetweenHalfOpenState {get;set;}
    public long TimeoutMilliseconds {get;set;}
  }
}
