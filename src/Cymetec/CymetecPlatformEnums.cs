/*
 * Nests the gender and app store enumerations; their values count up from zero, with Unknown and
 * Apple first.
 */
namespace Cymetec
{
    public class CymetecPlatformEnums
    {
        public enum Gender
        {
            Unknown,
            Male,
            Female,
            Other
        };

        public enum Store
        {
            Apple,
            Google,
            Amazon
        };
    }
}
