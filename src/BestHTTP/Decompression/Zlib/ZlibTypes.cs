/*
 * Zlib enums: the progress states of a compression block, the direction of a stream, and the
 * compression strategies.
 */
namespace BestHTTP.Decompression.Zlib
{
    internal enum BlockState
    {
        NeedMore,
        BlockDone,
        FinishStarted,
        FinishDone
    }

    public enum CompressionMode
    {
        Compress,
        Decompress
    }

    public enum CompressionStrategy
    {
        Default,
        Filtered,
        HuffmanOnly
    }
}
