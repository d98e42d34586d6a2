/*
 * Runs a loading panel that cycles through tips of one type, showing each tip's image, localized
 * texts, number and a superstar portrait for SlideShowInterval seconds. TriggerSlideShow starts a
 * coroutine that fades the panel in and loops over the tips. StopSlideShow stops that coroutine,
 * waits for the panel tweens, sets IsNextSceneReady, destroys the panel and then runs the
 * callback. Start, level loads and Update, about twice a second, attach the canvas to the first
 * camera found among three UI layers.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

public class SlideShowController : Singleton<SlideShowController>
{
    public Image TipsImage;
    public Image SuperstarTexture;
    public Text title;
    public Text description;
    public Text tipNum;

    public UITweenController showPanelTween;
    public UITweenController showTipTween;
    public UITweenController hidePanelTween;
    public UITweenController hideTipTween;

    Coroutine mPlayingRout;
    Camera targetCam;
    int mTargetLayer;

    public float SlideShowInterval = 10f;
    public bool SlideShowTriggered = false;
    IEnumerator SlideShowCoroutine;

    /// <summary>
    /// These are keys looked up in SSGroupDataManager when a tip has no portrait path of its own;
    /// one key is picked at random.
    /// </summary>
    string[] texturePaths = { "SS_SuperstarA_Alt", "SS_SuperstarB_Alt", "SS_SuperstarC_Alt", "SS_SuperstarD_Alt" };
    List<TipsData> mCurrentTipList = new List<TipsData>();

    public bool IsNextSceneReady = false;
    bool mStop = false;
    int mCurrentTipIdx = 0;
    float timer = 0;
    float interval = 0.5f;

    void Start()
    {
        RemapIconToCam();
    }

    void OnLevelWasLoaded(int i)
    {
        RemapIconToCam();
    }

    public void SetRandomSuperstarTextureFromODL(TipsData tip)
    {
        // A non-null tip whose path is not string.Empty loads that path, while a null tip or one
        // with an empty path gets a random portrait.
        if (tip != null && tip.SuperstarTexturePath != string.Empty)
        {
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(tip.SuperstarTexturePath, SuperstarTexture, null, null, false, true, null, false);
        }
        else
        {
            // The integer overload of Range excludes the maximum, so rand is 0 to 3 for the four
            // keys.
            int rand = UnityEngine.Random.Range(0, texturePaths.Length);
            SetSuperstarTextureFromODL(rand);
        }
    }

    public void SetSuperstarTextureFromODL(int n)
    {
        string portraitPath = string.Empty;

        if (SSGroupDataManager.Instance.GetData(texturePaths[n], true) != null)
        {
            portraitPath = SSGroupDataManager.Instance.GetData(texturePaths[n], true).PortraitTextureBig;
        }

        // When the group has no data or no big portrait, nothing is loaded and the image keeps its
        // current texture.
        if (!string.IsNullOrEmpty(portraitPath))
        {
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(portraitPath, SuperstarTexture, null, null, false, true, null, false);
        }
    }

    public void RemapIconToCam()
    {
        Canvas can = GetComponent<Canvas>();
        // The search order is loading camera, then particle camera, then plain UI camera. A
        // loading camera found on any call replaces the held one, while the other two are tried
        // only while no camera is held.
        int layerId = LayerMask.NameToLayer("UI ServerLoadingCam");
        Camera loadingCam = LORNETIAUtils.FindCameraForLayer(layerId);
        if (loadingCam != null)
        {
            targetCam = loadingCam;
            mTargetLayer = layerId;
        }
        //check for other camera only when the camera is not found yet 
        if (targetCam == null)
        {
            layerId = LayerMask.NameToLayer("UI Particle");
            Camera particleCam = LORNETIAUtils.FindCameraForLayer(layerId);
            if (particleCam != null)
            {
                targetCam = particleCam;
                mTargetLayer = layerId;
            }
        }
        //check for other camera only when the camera is not found yet 
        if (targetCam == null)
        {
            layerId = LayerMask.NameToLayer("UI");
            Camera frontendCam = LORNETIAUtils.FindCameraForLayer(layerId);
            if (frontendCam != null)
            {
                targetCam = frontendCam;
                mTargetLayer = layerId;
            }
        }
        can.worldCamera = targetCam;
        // Moves the panel to the layer of the chosen camera, or to the layer last searched when no
        // camera is found.
        transform.gameObject.ChangeLayer(targetCam != null ? mTargetLayer : layerId);
    }

    public void Show()
    {
        showPanelTween.Play();
    }

    public void Hide()
    {
        hidePanelTween.Play();
    }

    public void TriggerSlideShow(TipsType tipType = TipsType.Common)
    {
        // The enumerator is kept so StopAndDestroyPanel can stop this exact coroutine.
        SlideShowCoroutine = PlaySlideShow(tipType);
        StartCoroutine(SlideShowCoroutine);
    }

    IEnumerator PlaySlideShow(TipsType tipType = TipsType.Common)
    {
        IsNextSceneReady = false;
        showPanelTween.Play();
        GetTips(tipType);

        // StopSlideShow sets mStop, but StopAndDestroyPanel also stops the coroutine outright, so
        // the loop can end during a wait.
        while (!mStop)
        {
            Populate(mCurrentTipList[mCurrentTipIdx]);
            showTipTween.Play();
            
            yield return new WaitForSeconds(SlideShowInterval);

            hideTipTween.Play();
            mCurrentTipIdx++;

            // This wraps the index, so with three tips it runs 0, 1, 2, 0.
            if (mCurrentTipIdx == mCurrentTipList.Count)
            {
                mCurrentTipIdx = 0;
            }

            // The next tip is populated only after the hide tween finishes, so the fade-out still
            // shows the old content.
            while (hideTipTween.AnyTweenPlaying())
            {
                yield return null;
            }
        }
    }

    public void StopSlideShow(Action doneCallback= null)
    {
        mStop = true;
        StartCoroutine(StopAndDestroyPanel(doneCallback));
    }

    public IEnumerator StopAndDestroyPanel(Action doneCallback = null)
    {
        StopCoroutine(SlideShowCoroutine);

        // A running show tween is allowed to finish so the hide tween does not start over it, and
        // the hide is skipped if Hide already started it.
        while (showPanelTween.AnyTweenPlaying())
        {
            yield return null;
        }

        if (!hidePanelTween.AnyTweenPlaying())
            hidePanelTween.Play();

        // IsNextSceneReady turns true while the panel is still fading out.
        IsNextSceneReady = true;
        
        while (hidePanelTween.AnyTweenPlaying())
        {
            yield return null;
        }

        // Unity defers Destroy to the end of the frame, so the callback still runs in this step.
        Destroy(this.gameObject);

        if (doneCallback != null)
            doneCallback();
    }

    public void GetTips(TipsType tipType = TipsType.Common)
    {
        mCurrentTipList = TipsDataManager.Instance.GetTipsList(tipType);
    }

    private void LoadTipTextureCallback(string textureName, Texture loadedTexture, object loadStreamedTextureCallbackParam)
    {
        if (Singleton<WPAssetBundleDownloaderUI>.HasInstance)
        {
            Singleton<WPAssetBundleDownloaderUI>.Instance.ForceHideProgressBar = false;
        }
    }

    private void Populate(TipsData tip)
    {
        if (TipsImage != null)
        {
            // The previous tip's image is hidden before the new one is requested from the UI/Tips/
            // folder.
            TipsImage.enabled = false;
            LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage("UI/Tips/" + tip.TipImage, TipsImage, null, null, false, true, null, false);
        }

        SetRandomSuperstarTextureFromODL(tip);

        if (title != null)
        {
            title.text = LORNETIALocalization.Get(tip.Title);
        }

        if (description != null)
        {
            description.text = LORNETIALocalization.Get(tip.Description);
        }

        if (tipNum != null)
        {
            tipNum.text = tip.TipNum.ToString();
        }
    }

    void Update()
    {
        // RemapIconToCam reruns once timer exceeds interval; at 60 frames per second, about 31
        // frames of 0.0167 s pass first.
        if (timer > interval)
        {
            RemapIconToCam();
            timer = 0;
        }
        else
        {
            timer += Time.deltaTime;
        }
    }
}
