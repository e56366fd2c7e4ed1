namespace BestHTTP.Decompression.Zlib
{
	/// <summary>
	/// Describes how inflate/deflate should handle flushing.
	/// </summary>
	public enum FlushType
	{
		/// <summary>
		/// Values follow declaration order from None = 0 to Finish = 4, so reordering changes their
		/// numbers.
		/// </summary>
		None,
		Partial,
		Sync,
		Full,
		Finish
	}
}
