/*
 * Exception that CircuitBreakerCommand.Execute rethrows instead of returning its fallback.
 */
using System;

namespace VelriRen.Common.CircuitBreaker
{
  public class BadRequestException : Exception
  {
    public BadRequestException()
    {
    }
  }
}
