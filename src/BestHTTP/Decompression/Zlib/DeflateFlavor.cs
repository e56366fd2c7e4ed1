/*
 * Names three deflate modes for the compressor: Store, Fast and Slow.
 */
namespace BestHTTP.Decompression.Zlib
{
    enum DeflateFlavor {
        Store,
        Fast,
        Slow
    }
}
