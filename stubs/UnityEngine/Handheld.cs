// Stand-in for UnityEngine.Handheld and the full-screen movie modes (the engine is not available here): no movie is played.
namespace UnityEngine
{
    public enum FullScreenMovieControlMode
    {
        CancelOnInput = 2
    }

    public enum FullScreenMovieScalingMode
    {
        AspectFill = 2
    }

    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            return false;
        }
    }
}
