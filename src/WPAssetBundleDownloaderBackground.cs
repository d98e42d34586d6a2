using UnityEngine;

/// <summary>
/// The backdrop shown behind the download overlay while the connect screen loads; the connect
/// screen destroys its object once loading is done.
/// </summary>
public class WPAssetBundleDownloaderBackground : MonoBehaviour
{
}
