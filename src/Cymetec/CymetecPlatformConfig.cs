/*
 * Decodes a Base64 app key into JSON and copies its identifiers and tokens into serialized fields
 * of a Unity ScriptableObject. The rest of the code reads these fields through read-only
 * properties. Init fills the key fields and SetProductionMode changes the production flag; neither
 * touches the other's state. IsValid checks that a required subset of tokens is non-empty and logs
 * the ToString dump when one is missing. AttributionConfig bundles the six Android attribution
 * tokens into one config object, and LoadFromResources returns the asset instance held under
 * Resources.
 */
using System;
using UnityEngine;
using Cymetec_SimpleJSON;

namespace Cymetec
{
    /// <summary>
    /// Asset that holds the service keys decoded from the app key. LoadFromResources finds it by
    /// the asset name "CymetecPlatformConfig", so renaming the asset breaks loading.
    /// </summary>
    [Serializable]
    public class CymetecPlatformConfig : ScriptableObject
    {
        /// <summary>
        /// SerializeField makes Unity serialize these private fields with the asset, so values
        /// written by Init or set in the editor can be stored in it. Except for _appKey, which
        /// holds the raw key itself, each field from here to _bugsnagProdAndroidApiKey, plus the
        /// three dev fields below, is read by Init from one JSON member.
        /// </summary>
        [SerializeField] string _appKey;
        [SerializeField] string _titanKey;
        [SerializeField] string _facebookId;
        [SerializeField] string _nanigansId;
        [SerializeField] string _adjustAppTokeniOS;
        [SerializeField] string _adjustAppTokenAndroid;
        [SerializeField] string _adjustSetPropsTokeniOS;
        [SerializeField] string _adjustSetUserIdTokeniOS;
        [SerializeField] string _adjustGeneralRevenueTokeniOS;
        [SerializeField] string _adjustLoginTokeniOS;
        [SerializeField] string _adjustLevelUpTokeniOS;
        [SerializeField] string _adjustSetPropsTokenAndroid;
        [SerializeField] string _adjustSetUserIdTokenAndroid;
        [SerializeField] string _adjustGeneralRevenueTokenAndroid;
        [SerializeField] string _adjustLoginTokenAndroid;
        [SerializeField] string _adjustLevelUpTokenAndroid;
        [SerializeField] string _helpshiftApiKey;
        [SerializeField] string _helpshiftDomain;
        [SerializeField] string _helpshiftAppId;
        [SerializeField] string _helpshiftiOSAppId;
        [SerializeField] string _helpshiftAndroidAppId;
        [SerializeField] string _leanplumAppId;
        [SerializeField] string _leanplumProdKey;
        [SerializeField] string _leanplumGcmSenderId;
        [SerializeField] string _hockeyAppIdiOS;
        [SerializeField] string _hockeyAppIdAndroid;
        [SerializeField] string _hockeyAppIdWindowsPhone;
        [SerializeField] string _hockeyAppIdOther;
        [SerializeField] string _bugsnagProdiOSApiKey;
        [SerializeField] string _bugsnagProdAndroidApiKey;
        /// <summary>
        /// Public and not written by Init, so its value comes only from the asset or from other
        /// code.
        /// </summary>
        [SerializeField] public string nonMobileBundleId;
        [SerializeField] public string spSdkVersion;

        [SerializeField] string _leanplumDevKey;
        [SerializeField] string _bugsnagDeviOSApiKey;
        [SerializeField] string _bugsnagDevAndroidApiKey;

        /// <summary>
        /// Starts true for a new asset; only SetProductionMode changes it, and Init leaves it as it
        /// is.
        /// </summary>
        [SerializeField] bool _productionMode = true;

        /// <summary>
        /// Decodes appConfigKey in three stages: Base64 to bytes, bytes to a UTF-8 string, and the
        /// string to a JSON tree. It then reads each field by a fixed member name. All assignments
        /// run in order inside one try, so if a step throws, fields assigned before it keep their
        /// new values and later ones keep what they held; nothing is reset.
        /// </summary>
        public void Init(string appConfigKey)
        {
            // Set before the try, so the version is written even when the key cannot be decoded.
            spSdkVersion = "2.11.1";

            try
            {
                // Throws on a null or non-Base64 key, which the catch turns into a logged error
                // with no key field changed.
                byte[] base64EncodedBytes = System.Convert.FromBase64String(appConfigKey);
                var base64DecodedString = System.Text.Encoding.UTF8.GetString(
                    base64EncodedBytes, 0, base64EncodedBytes.Length);

                JSONNode parsedJsonObj = JSON.Parse(base64DecodedString);

                _titanKey = (string)parsedJsonObj["TitanKey"];
                _facebookId = (string)parsedJsonObj["FacebookId"];
                _nanigansId = (string)parsedJsonObj["NanigansId"];

                _adjustAppTokenAndroid = (string)parsedJsonObj["AdjustAndroidAppToken"];
                _adjustSetPropsTokenAndroid = (string)parsedJsonObj["AdjustAndroidSetPropsToken"];
                _adjustSetUserIdTokenAndroid = (string)parsedJsonObj["AdjustAndroidSetUserIdToken"];
                _adjustGeneralRevenueTokenAndroid = (string)parsedJsonObj["AdjustAndroidGeneralRevenueToken"];
                _adjustLoginTokenAndroid = (string)parsedJsonObj["AdjustAndroidLoginToken"];
                _adjustLevelUpTokenAndroid = (string)parsedJsonObj["AdjustAndroidLevelUpToken"];

                _adjustAppTokeniOS = (string)parsedJsonObj["AdjustIosAppToken"];
                _adjustSetPropsTokeniOS = (string)parsedJsonObj["AdjustIosSetPropsToken"];
                _adjustSetUserIdTokeniOS = (string)parsedJsonObj["AdjustIosSetUserIdToken"];
                _adjustGeneralRevenueTokeniOS = (string)parsedJsonObj["AdjustIosGeneralRevenueToken"];
                _adjustLoginTokeniOS = (string)parsedJsonObj["AdjustIosLoginToken"];
                _adjustLevelUpTokeniOS = (string)parsedJsonObj["AdjustIosLevelUpToken"];

                _helpshiftApiKey = (string)parsedJsonObj["HelpshiftApiKey"];
                _helpshiftDomain = (string)parsedJsonObj["HelpshiftDomain"];
                _helpshiftAppId = (string)parsedJsonObj["HelpshiftAppId"];
                _helpshiftiOSAppId = (string)parsedJsonObj["HelpshiftiOSAppId"];
                _helpshiftAndroidAppId = (string)parsedJsonObj["HelpshiftAndroidAppId"];

                _leanplumAppId = (string)parsedJsonObj["LeanplumAppId"];
                _leanplumProdKey = (string)parsedJsonObj["LeanplumProdKey"];
                _leanplumGcmSenderId = (string)parsedJsonObj["LeanplumGcmSenderId"];

                _hockeyAppIdiOS = (string)parsedJsonObj["HockeyAppIdiOS"];
                _hockeyAppIdAndroid = (string)parsedJsonObj["HockeyAppIdAndroid"];
                _hockeyAppIdWindowsPhone = (string)parsedJsonObj["HockeyAppIdWindowsPhone"];
                _hockeyAppIdOther = (string)parsedJsonObj["HockeyAppIdOther"];

                _bugsnagProdiOSApiKey = (string)parsedJsonObj["BugsnagProdiOSApiKey"];
                _bugsnagProdAndroidApiKey = (string)parsedJsonObj["BugsnagProdAndroidApiKey"];

                // Stored only after every production field was read without an exception, so
                // AppKey keeps its old value when decoding stops earlier; the three dev fields are
                // read after it.
                _appKey = appConfigKey;

                _leanplumDevKey = (string)parsedJsonObj["LeanplumDevKey"];

                _bugsnagDeviOSApiKey = (string)parsedJsonObj["BugsnagDeviOSApiKey"];
                _bugsnagDevAndroidApiKey = (string)parsedJsonObj["BugsnagDevAndroidApiKey"];
            }
            catch
            {
                // The error is logged and not rethrown; a failed decode shows up afterwards
                // through IsValid, which checks fields Init would have filled.
                SPLogger.LogError("Failed to parse the app key - please check that you've entered a valid app key into the Cymetec Configuration Window");
            }
        }

        public bool ProductionMode { get { return _productionMode; } }
        public string AppKey { get { return _appKey; } }
        public string TitanKey { get { return _titanKey; } }
        public string NanigansId { get { return _nanigansId; } }
        public string FacebookId { get { return _facebookId; } }
        public string HelpshiftApiKey { get { return _helpshiftApiKey; } }
        public string HelpshiftDomain { get { return _helpshiftDomain; } }
        public string HelpshiftAppId { get { return _helpshiftAppId; } }
        public string HelpshiftiOSAppId { get { return _helpshiftiOSAppId; } }
        public string HelpshiftAndroidAppId { get { return _helpshiftAndroidAppId; } }

        public string LeanplumAppId { get { return _leanplumAppId; } }
        public string LeanplumProdKey { get { return _leanplumProdKey; } }
        public string LeanplumGcmSenderId { get { return _leanplumGcmSenderId; } }

        public string HockeyAppIdiOS { get { return _hockeyAppIdiOS; } }
        public string HockeyAppIdAndroid { get { return _hockeyAppIdAndroid; } }
        public string HockeyAppIdWindowsPhone { get { return _hockeyAppIdWindowsPhone; } }
        public string HockeyAppIdOther { get { return _hockeyAppIdOther; } }

        public string BugsnagProdiOSApiKey { get { return _bugsnagProdiOSApiKey; } }
        public string BugsnagProdAndroidApiKey { get { return _bugsnagProdAndroidApiKey; } }

        public string LeanplumDevKey { get { return _leanplumDevKey; } }
        public string BugsnagDeviOSApiKey { get { return _bugsnagDeviOSApiKey; } }
        public string BugsnagDevAndroidApiKey { get { return _bugsnagDevAndroidApiKey; } }

        /// <summary>
        /// Built anew on each read from the six Android token fields, passed by position, so their
        /// order here must match the Config constructor's parameter order.
        /// </summary>
        public AttributionWrapper.Config AttributionConfig
        {
            get
            {
                return new AttributionWrapper.Config(
                    _adjustAppTokenAndroid,
                    _adjustSetPropsTokenAndroid,
                    _adjustSetUserIdTokenAndroid,
                    _adjustGeneralRevenueTokenAndroid,
                    _adjustLoginTokenAndroid,
                    _adjustLevelUpTokenAndroid);
            }
        }

        /// <summary>
        /// Requires the titan key and the app, set-props and set-user-id tokens for both iOS and
        /// Android; the revenue, login and level-up tokens and all other keys are not checked. Each
        /// failing read also logs the whole ToString dump, so repeated reads repeat the log.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (string.IsNullOrEmpty(_titanKey) ||
                    string.IsNullOrEmpty(_adjustAppTokeniOS) ||
                    string.IsNullOrEmpty(_adjustSetPropsTokeniOS) ||
                    string.IsNullOrEmpty(_adjustSetUserIdTokeniOS) ||

                    string.IsNullOrEmpty(_adjustAppTokenAndroid) ||
                    string.IsNullOrEmpty(_adjustSetPropsTokenAndroid) ||
                    string.IsNullOrEmpty(_adjustSetUserIdTokenAndroid)
                    )
                {
                    SPLogger.LogError("CymetecConfig invalid:" + this);

                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The only member that changes _productionMode; Init does not reset it.
        /// </summary>
        public void SetProductionMode(bool prodMode)
        {
            _productionMode = prodMode;
        }

        /// <summary>
        /// The placeholders {0} to {15} map by position to the sixteen arguments below: the
        /// production flag, three keys and twelve tokens. A new line needs a placeholder and an
        /// argument at matching positions, or string.Format throws a FormatException.
        /// </summary>
        public override string ToString()
        {
            return string.Format("CymetecPlatformConfig:\n" +
                "ProductionMode={0}\n" +
                "TitanKey={1}\n" +
                "NanigansId={2}\n" +
                "FacebookId={3}\n" +
                "_adjustAppTokeniOS={4}\n" +
                "_adjustSetPropsTokeniOS={5}\n" +
                "_adjustSetUserIdTokeniOS={6}\n" +
                "_adjustGeneralRevenueTokeniOS={7}\n" +
                "_adjustLoginTokeniOS={8}\n" +
                "_adjustLevelUpTokeniOS={9}\n" +

                "_adjustAppTokenAndroid={10}\n" +
                "_adjustSetPropsTokenAndroid={11}\n" +
                "_adjustSetUserIdTokenAndroid={12}\n" +
                "_adjustGeneralRevenueTokenAndroid={13}\n" +
                "_adjustLoginTokenAndroid={14}\n" +
                "_adjustLevelUpTokenAndroid={15}",

                ProductionMode,
                TitanKey,
                NanigansId,
                FacebookId,

                _adjustAppTokeniOS,
                _adjustSetPropsTokeniOS,
                _adjustSetUserIdTokeniOS,
                _adjustGeneralRevenueTokeniOS,
                _adjustLoginTokeniOS,
                _adjustLevelUpTokeniOS,

                _adjustAppTokenAndroid,
                _adjustSetPropsTokenAndroid,
                _adjustSetUserIdTokenAndroid,
                _adjustGeneralRevenueTokenAndroid,
                _adjustLoginTokenAndroid,
                _adjustLevelUpTokenAndroid);
        }

        public static CymetecPlatformConfig LoadFromResources()
        {
            // Resources.Load returns null when no asset of this type exists at that path, and that
            // null is passed straight back to the caller.
            CymetecPlatformConfig config = Resources.Load<CymetecPlatformConfig>("CymetecPlatformConfig");

            return config;
        }
    }
}
