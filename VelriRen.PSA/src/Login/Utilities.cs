/*
 * Reports whether the operating system is 64-bit, as Environment tells it.
 */
namespace VelriRen.PSA.Login
{
	public static class Utilities
	{
		public static bool Is64BitOperatingSystem()
		{
			return System.Environment.Is64BitOperatingSystem;
		}
	}
}
