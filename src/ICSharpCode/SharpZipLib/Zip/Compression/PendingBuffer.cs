/*
 * Holds a byte buffer, start and end positions, and pending bits.
 */
using ICSharpCode.SharpZipLib.Checksums;

namespace ICSharpCode.SharpZipLib.Zip.Compression
{
	public class PendingBuffer
	{
		#region Instance Fields
		byte[] buffer_;
		int start;
		int end;
		
		uint bits;
		int bitCount;
		#endregion
		
	}
}
