/*
 * Three-state status where None is zero, the default for an unset field.
 */
namespace VelriRen.PSA.Common
{
	public enum ControlStatus
	{
		None = 0,
		Error = 1,
		Success = 2
	}
}
