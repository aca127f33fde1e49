/*
 * Declares archive storage whose only shown member is Dispose.
 */
namespace ICSharpCode.SharpZipLib.Zip 
{
	public interface IArchiveStorage 
	{
		void Dispose();
	}
}
