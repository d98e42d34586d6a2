/*
 * Starts the game after an OBB download. Start shows a progress dialog and requests the download,
 * and a failure shows an alert whose button or cancel restarts the same download. Success sets a
 * flag that Update reads on a later frame to set a 60 fps target and load the connect scene.
 */
using UnityEngine;

public class StartupSceneController : MonoBehaviour
{
    private bool shouldStartup = false;

    void Awake()
    {
        // Early initialize LORNETIAMemoryManager to register the exit of the game
        LORNETIASingleton<LORNETIAMemoryManager>.GetInstance(true, null, false);
        // Early initialize Local notification to register the exit of the game
        LORNETIASingleton<WPLocalNotificationManager>.GetInstance(true, null, true);
        
        LORNETIAMusicController.UpdateMusicStatus();
        // Quality level 1 is applied only on devices not reported as low end.
        if (!KFFLODManager.IsLowEndDevice())
        {
            QualitySettings.SetQualityLevel(1);
        }
    }

    void OnEnable()
    {
        // Handlers are added on enable and removed on disable, so a disabled controller gets no
        // alert events.
        EtceteraAndroidManager.alertButtonClickedEvent += AlertButtonClicked;
        EtceteraAndroidManager.alertCancelledEvent += AlerCancelled;
    }

    void OnDisable()
    {
        EtceteraAndroidManager.alertButtonClickedEvent -= AlertButtonClicked;
        EtceteraAndroidManager.alertCancelledEvent -= AlerCancelled;
    }

    void Start()
    {
        StartDownload();
    }

    void DownloadOBBDoneCallback(bool success, string error)
    {
        if (success)
        {
            EtceteraAndroid.hideProgressDialog();
            shouldStartup = true;
        }
        else
        {
            //if there is an error with OBB, prompt user
            EtceteraAndroid.hideProgressDialog();
            EtceteraAndroid.showAlert("OBB download failed.", error, "Retry");
        }
    }

    void Update()
    {
        if (shouldStartup)
        {
            // The flag is cleared first, so Startup runs once per successful download.
            shouldStartup = false;
            Startup();
        }
    }

    private void Startup()
    {
        Application.targetFrameRate = 60;
        SceneFlowManager.Instance.LoadConnectSceneDirect(true);
    }

    void AlertButtonClicked(string buttonText)
    {
        Retry();
    }

    void AlerCancelled()
    {
        Retry();
    }

    void Retry()
    {
        StartDownload();
    }

    void StartDownload()
    {
        // Any dialog left from a previous attempt is hidden before a new one is shown.
        EtceteraAndroid.hideProgressDialog();
        EtceteraAndroid.showProgressDialog(string.Empty, "Downloading OBB...");

        KFFOBBDownloader.Instance.DownloadOBB(DownloadOBBDoneCallback);
    }
}
