namespace ICSharpCode.SharpZipLib.Zip {
	/// <summary>
	/// Values are fixed, non-sequential numbers, so keep each one as given when adding members.
	/// </summary>
	public enum CompressionMethod {
		Stored     = 0,      /// Stored (no compress)
		Deflated   = 8,      /// Deflated (LZ77 compression)
		Deflate64  = 9,      /// Deflate64
		BZip2      = 11,     /// BZip2
		WinZipAES  = 99,     /// AES encryption used
	}
}
