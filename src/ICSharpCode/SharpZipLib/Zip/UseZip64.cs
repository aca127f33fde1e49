/*
 * Enumerates three Zip64 modes: Off, On and Dynamic.
 */
namespace ICSharpCode.SharpZipLib.Zip
{
	public enum UseZip64
	{
		Off     = 0,
		On      = 1,
		Dynamic = 2,
	}
}
