/*
 * Two directions for moving a layout column, with Up as zero and so the default.
 */
namespace VelriRen.PSA.Common
{
	public enum LayoutColumnMoveDirection
	{
		Up = 0,
		Down = 1
	}
}
