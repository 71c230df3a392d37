/*
 * Lists three column alignments, with explicit values zero through two.
 */
namespace VelriRen.PSA.Common
{
	public enum ColumnAlignmentType
	{
		Left = 0,
		Center = 1,
		Right = 2
	}
}
