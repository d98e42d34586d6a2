// Stand-in for Unity's QualitySettings: keeps the chosen level and values; nothing is drawn.
namespace UnityEngine
{
    public enum ShadowResolution { Low, Medium, High, VeryHigh }

    public static class QualitySettings
    {
        /// <summary>
        /// These are two fixed levels. Unity takes the list from the project's quality settings.
        /// </summary>
        public static string[] names { get; } = { "Low", "High" };
        static int level;

        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            level = Mathf.Clamp(index, 0, names.Length - 1);
        }

        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.High;
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; }
    }
}
