// Stand-in for UnityEngine.QualitySettings (the engine is not available here): a holder of the settings the game writes.
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int masterTextureLimit { get; set; }

        public static void SetQualityLevel(int index)
        {
        }
    }
}
