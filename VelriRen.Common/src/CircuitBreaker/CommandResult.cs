/*
 * Pairs a success flag with a T value; both remain settable after construction.
 */
namespace VelriRen.Common.CircuitBreaker
{
  public class CommandResult<T>
  {
    public bool Success { get; set; }
    public T ReturnValue { get; set; }

    public CommandResult(bool success, T returnValue)
    {
      Success = success;
      ReturnValue = returnValue;
    }
  }
}
