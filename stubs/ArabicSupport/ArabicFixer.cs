// Stand-in for the ArabicSupport package's ArabicFixer (not available here): returns the text unchanged (no letter shaping or reordering).
namespace ArabicSupport
{
    public static class ArabicFixer
    {
        public static string Fix(string str)
        {
            return str;
        }
    }
}
