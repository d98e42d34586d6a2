/*
 * Static entry points for plain, warning and error log messages, each taking one message string.
 */
namespace Cymetec.Util
{
    public static class AdsLogger
    {
        public static void Log(string msg)
        {
        }

        public static void LogWarning(string msg)
        {
        }

        public static void LogError(string msg)
        {
        }
    }
}
