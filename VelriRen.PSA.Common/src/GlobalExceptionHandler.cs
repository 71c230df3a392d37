/*
 * A static relay: calling OnCaughtUnhandledException raises CaughtUnhandledException for every
 * subscriber, and nothing happens when none are attached.
 */
namespace VelriRen.PSA.Common
{
    public static class GlobalExceptionHandler
    {
        public static event CaughtUnhandledExceptionEventHandler CaughtUnhandledException;

        public static void OnCaughtUnhandledException(object sender, CaughtUnhandledExceptionEventArgs args)
        {
            CaughtUnhandledException?.Invoke(sender, args);
        }
    }
}
