/*
 * Defines a delegate type taking a sender and CaughtUnhandledExceptionEventArgs.
 */
namespace VelriRen.PSA.Common
{
	public delegate void CaughtUnhandledExceptionEventHandler(object sender, CaughtUnhandledExceptionEventArgs args);
}
