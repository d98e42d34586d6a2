/*
 * Groups string constants for viral channel types and the local notification type.
 */
namespace Cymetec
{
    public class CymetecPlatformConstants
    {
        public const string kFacebookViralType = "Facebook";
        public const string kSmsViralType = "SMS";

        public const string NotificationTypeLocal = "local";
    }
}
