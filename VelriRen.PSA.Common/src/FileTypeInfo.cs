/*
 * Two file kinds, with Control as zero and so the default value.
 */
namespace VelriRen.PSA.Common
{
	public enum FileTypeInfo
	{
		Control = 0,
		Image = 1
	}
}
