/*
 * Sort states where None is zero, so an unset value reads as None.
 */
namespace VelriRen.PSA.Common
{
	public enum SortTypeInfo
	{
		None = 0,
		Ascending = 1,
		Descending = 2
	}
}
