/*
 * Shows one shared tooltip bubble, either a text string or an instantiated prefab, with a tail
 * pointing at a target position. Each Show overload resolves the tail direction from the Config,
 * applies timeout and sizing through ApplyConfig, plays the show tween, and then starts
 * UpdatePivot. That coroutine waits one frame for layout, positions the body beside the tail, and
 * then caps the text width. Every Show registers OnClickClose with the back-button manager.
 * OnClickClose is reached by a click, by the back button, or when the timeout runs out in Update,
 * and it hides the bubble before Cleanup destroys any prefab instance.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIToolTipController : Singleton<UIToolTipController>
{

    // FIELDS

    [Header("Tooltip")]

    [SerializeField]
    private UITweenController showTween;

    [SerializeField]
    private UITweenController hideTween;

    [SerializeField]
    private Transform root;

    [SerializeField]
    private Text text;

    [SerializeField] private GameObject body;

    [SerializeField]
    private RectTransform tailTransform;

    /// <summary>
    /// Backing field for tailDirection. Write through the property so the tail sprite's rotation
    /// stays in step with the stored value.
    /// </summary>
    private TailDirection _TailDirection;

    /// <summary>
    /// Current prefab instance under body, or null when the tooltip shows plain text.
    /// </summary>
    private GameObject screen;

    /// <summary>
    /// Seconds left before the tooltip closes itself. Zero or less means there is no countdown.
    /// </summary>
    private float timeoutRemain;

    /// <summary>
    /// True only in text mode with no fixed width or height. It lets UpdatePrefferedWidth cap the
    /// body at 300.
    /// </summary>
    private bool setPrefWidth;

    private int origFontSize = 20;
    /// <summary>
    /// Stays -1 unless Start finds a Canvas on this object.
    /// </summary>
    private int initialSortOrder = -1;


    // PROPERTIES

    private TailDirection tailDirection
    {
        get
        { return _TailDirection; }
        set
        {
            _TailDirection = value;
            // The tail art points right at 0°, so Left is rotated 180°, Up +90° and Down -90°. The
            // Auto values match no case and leave the rotation unchanged, because
            // SetTargetAndConfig resolves them before assigning.
            switch (_TailDirection)
            {
                case TailDirection.Left:
                    tailTransform.localRotation = Quaternion.Euler(0, 0, -180);
                    break;
                case TailDirection.Right:
                    tailTransform.localRotation = Quaternion.Euler(0, 0, 0);
                    break;
                case TailDirection.Up:
                    tailTransform.localRotation = Quaternion.Euler(0, 0, 90);
                    break;
                case TailDirection.Down:
                    tailTransform.localRotation = Quaternion.Euler(0, 0, -90);
                    break;
            }
        }
    }

    // METHODS

    void Start()
    {
        // Captures the inspector font size so each text Show can restore it.
        origFontSize = text.fontSize;

        var canvasComp = this.gameObject.GetComponent<Canvas>();

        if (canvasComp)
        {
            canvasComp.sortingLayerName = "UI Menus";
            this.initialSortOrder = canvasComp.sortingOrder;
        }
    }

    void Update()
    {
        // Closes only on the frame the countdown crosses zero. OnClickClose then zeroes it, so it
        // never fires twice.
        if (this.timeoutRemain > 0)
        {
            this.timeoutRemain -= Time.deltaTime;
            if (this.timeoutRemain <= 0)
            {
                this.OnClickClose();
            }
        }
    }

    public bool IsActive()
    {
        if (this.root == null)
        {
            return false;
        }

        return this.root.gameObject.activeInHierarchy;
    }

    public void Show(GameObject targetObject, Config config, string text, int sortOrder = -1)
    {
        this.Show(targetObject.transform.position, config, text, sortOrder);
    }

    public void Show(Vector3 targetPosition, Config config, string text, int sortOrder = -1)
    {
        // Clears any earlier 300 cap so the layout can measure the new text at its natural width.
        body.GetComponent<LayoutElement>().preferredWidth = -1f;
        setPrefWidth = true;
        SetTargetAndConfig(targetPosition, config);
        // A prefab left by an earlier Show would stay in the body beside the text.
        if (this.screen != null)
        {
            Destroy(this.screen);
        }

        // Reattaches the text, which a prefab Show detaches from the body.
        this.text.transform.SetParent(body.transform);
        this.text.fontSize = origFontSize;
        this.text.text = text;
        showTween.Play();
        StartCoroutine (UpdatePivot());
        if (Singleton<BackButtonManager>.HasInstance)
        {
            Singleton<BackButtonManager>.Instance.AddBackCall(OnClickClose);
        }

        // With the default -1, the order goes back to the one captured in Start, so a raised order
        // from an earlier call does not persist.
        if (sortOrder != -1)
        {
            this.gameObject.GetComponent<Canvas>().sortingOrder = sortOrder;
        }
        else
        {
            this.gameObject.GetComponent<Canvas>().sortingOrder = initialSortOrder;
        }
    }

    public void Show(GameObject target, Config config, string prefabName, UIScreen.ScreenInfo info)
    {
        Show(target, config, UIPrefabs.GetPrefab(prefabName), info);
    }

    public void Show(Vector3 targetPosition, Config config, string prefabName, UIScreen.ScreenInfo info)
    {
        Show(targetPosition, config, UIPrefabs.GetPrefab(prefabName), info);
    }

    public void Show(GameObject target, Config config, GameObject prefab, UIScreen.ScreenInfo info)
    {
        Show(target.transform.position, config, prefab, info);
    }

    public void Show(Vector3 targetPosition, Config config, GameObject prefab, UIScreen.ScreenInfo info)
    {
        body.GetComponent<LayoutElement>().preferredWidth = -1f;
        // Prefab content is never width-capped, and the text is detached so only the prefab sits
        // in the layout.
        setPrefWidth = false;
        SetTargetAndConfig(targetPosition, config);

        text.transform.SetParent(null);
        // Any previous prefab instance is destroyed before the new one replaces the reference.
        if (this.screen != null)
        {
            Destroy(this.screen);
        }
        // Populate runs only when the prefab carries a UIToolTipScreen; other prefabs show as they
        // are.
        this.screen = body.InstantiateAsChild(prefab);
        var toolTipScreen = this.screen.GetComponent<UIToolTipScreen>();
        if (toolTipScreen != null)
        {
            toolTipScreen.Populate(info);
        }
        showTween.Play();
        StartCoroutine( this.UpdatePivot() );
        if (Singleton<BackButtonManager>.HasInstance)
        {
            Singleton<BackButtonManager>.Instance.AddBackCall(OnClickClose);
        }
    }

    private void SetTargetAndConfig(Vector3 target, Config config)
    {
        this.root.position = target;
        // Config is a shared reference, so the requested value is saved here and restored after
        // ApplyConfig. That keeps Auto settings reusable across calls.
        var requestedDirection = config.tailDirection;

        // The two single-axis Auto modes use the world position's sign, so a target at x = 0 or y
        // = 0 gets Left or Down.
        if (config.tailDirection == UIToolTipController.TailDirection.AutoLeftRight)
        {
            var index = this.root.position.x <= 0 ? UIToolTipController.TailDirection.Left : UIToolTipController.TailDirection.Right;
            config.tailDirection = index;
        }
        else if (config.tailDirection == UIToolTipController.TailDirection.AutoUpDown)
        {
            var index = this.root.position.y <= 0 ? UIToolTipController.TailDirection.Down : UIToolTipController.TailDirection.Up;
            config.tailDirection = index;
        }
        else if (config.tailDirection == UIToolTipController.TailDirection.Auto)
        {
            // The two screen diagonals split the view into four triangles, and the tail points
            // from the bubble toward the target in the triangle that holds it. Example on a
            // 1920×1080 screen (ratio 0.5625) with a target at (100, 540): left = 56.25. Since 540
            // > 56.25 the pair is {Left, Up}. Since 540 < 1080 − 56.25 = 1023.75 the result is
            // Left.
            Vector3 targetPos = Camera.main.WorldToScreenPoint(root.position);

            var tailDirs = new UIToolTipController.TailDirection[][]
            {
                new UIToolTipController.TailDirection[] {UIToolTipController.TailDirection.Left, UIToolTipController.TailDirection.Up},
                new UIToolTipController.TailDirection[] {UIToolTipController.TailDirection.Down, UIToolTipController.TailDirection.Right}
            };
            float screenRatio = (float)Camera.main.pixelHeight / (float)Camera.main.pixelWidth;

            UIToolTipController.TailDirection[] dirs;

            float left = screenRatio * targetPos.x;

            if (targetPos.y > left)
            {
                dirs = tailDirs[0];
            }
            else
            {
                dirs = tailDirs[1];
            }


            if (targetPos.y < -left + Camera.main.pixelHeight)
            {
                config.tailDirection = dirs[0];
            }
            else
            {
                config.tailDirection = dirs[1];
            }
        }

        ApplyConfig(config);
        // Restores the caller's value now that the resolved direction has been applied.
        config.tailDirection = requestedDirection;
    }

    private void ApplyConfig(Config config)
    {
        tailDirection = config.tailDirection;
        timeoutRemain = config.timeout;
        // This local shadows the body field and refers to its layout group.
        var body = this.body.GetComponent<HorizontalOrVerticalLayoutGroup>();

        // A value of zero or less lets the layout group size the text. A positive value sets the
        // text size directly and turns off the 300 cap.
        if (config.fixedWidth <= 0)
        {
            body.childControlWidth = true;
        }
        else
        {
            body.childControlWidth = false;
            this.text.rectTransform.SetWidth(config.fixedWidth);
            setPrefWidth = false;
        }

        if (config.fixedHeight <= 0)
        {
            body.childControlHeight = true;
        }
        else
        {
            body.childControlHeight = false;
            this.text.rectTransform.SetHeight(config.fixedHeight);
            setPrefWidth = false;
        }
    }

    private IEnumerator UpdatePivot()
    {
        // waits a frame so the prefferedWidth has a chance to change
        yield return null;

        Vector3 localPos = this.root.localPosition;

        var bodyLayoutGroup = this.body.GetComponent<HorizontalOrVerticalLayoutGroup>();
        var bodyRectTransform = this.body.GetComponent<RectTransform>();
        Vector2 anchoredPos = bodyRectTransform.anchoredPosition;
        Vector2 pivot = bodyRectTransform.pivot;
        Rect tailRect = this.tailTransform.rect;
        float halfTailWidth = tailRect.width / 2f;

        if (this.tailDirection == UIToolTipController.TailDirection.Up || this.tailDirection == UIToolTipController.TailDirection.Down)
        {
            // The pivot follows the target's screen fraction but is clamped so the tail stays
            // inside padding plus half the tail width. Example: width 200, padding 10/10 and tail
            // width 20 give a range of 0.1 to 0.9. A target at mid-screen gives 0.5.
            float minPivotX = (bodyLayoutGroup.padding.left + halfTailWidth) / bodyRectTransform.rect.width;
            float maxPivotX = (bodyRectTransform.rect.width - bodyLayoutGroup.padding.right - halfTailWidth) / bodyRectTransform.rect.width;
            var screenPos = Camera.main.WorldToScreenPoint(this.root.position);
            pivot.x = Mathf.Clamp(screenPos.x / Camera.main.pixelWidth, minPivotX, maxPivotX);
        }
        else if (this.tailDirection == UIToolTipController.TailDirection.Left || this.tailDirection == UIToolTipController.TailDirection.Right)
        {
            float minPivotY = (bodyLayoutGroup.padding.bottom + halfTailWidth) / bodyRectTransform.rect.height;
            float maxPivotY = (bodyRectTransform.rect.height - bodyLayoutGroup.padding.top - halfTailWidth) / bodyRectTransform.rect.height;
            var screenPos = Camera.main.WorldToScreenPoint(this.root.position);
            pivot.y = Mathf.Clamp(screenPos.y / Camera.main.pixelHeight, minPivotY, maxPivotY);
        }
        
        // Moves the body away from the root by the tail's width less 2 units.
        float tailOffset = this.tailTransform.rect.width - 2;

        // Pins the edge facing the tail (pivot 0 or 1) and shifts the body away from the target.
        // For example, Up sets pivot.y = 1 and moves the body down by tailOffset.
        switch (this.tailDirection)
        {
            case UIToolTipController.TailDirection.Left:
                pivot.x = 0f;
                anchoredPos.x = tailOffset;
                anchoredPos.y = 0f;
                break;
            case UIToolTipController.TailDirection.Right:
                pivot.x = 1f;
                anchoredPos.x = -tailOffset;
                anchoredPos.y = 0f;
                break;
            case UIToolTipController.TailDirection.Up:
                pivot.y = 1f;
                anchoredPos.x = 0f;
                anchoredPos.y = -tailOffset;
                break;
            case UIToolTipController.TailDirection.Down:
                pivot.y = 0f;
                anchoredPos.x = 0f;
                anchoredPos.y = tailOffset;
                break;
        }


        bodyRectTransform.pivot = pivot;
        bodyRectTransform.anchoredPosition = anchoredPos;

        // Runs after the one-frame wait, so preferredWidth reflects the newly assigned text.
        UpdatePrefferedWidth();
    }

    private void UpdatePrefferedWidth()
    {
        // Only text Shows without fixed sizing are capped. Wider text then wraps at 300.
        if (this.text.preferredWidth > 300 && setPrefWidth)
        {
            body.GetComponent<LayoutElement>().preferredWidth = 300;
        }
    }

    public void OnClickClose()
    {
        if (Singleton<BackButtonManager>.HasInstance)
        {
            Singleton<BackButtonManager>.Instance.RemoveBackCall(OnClickClose);
        }

        // Stops Update from calling this again while the hide tween plays.
        this.timeoutRemain = 0f;
        if (hideTween != null)
            hideTween.PlayWithCallback(new EventDelegate.Callback(() => Cleanup()), true);
        else
            Cleanup();
    }

    private void Cleanup()
    {
        // Resets the hide tween so the next Show starts from a clean state.
        if (hideTween != null)
            hideTween.StopAndReset();

        if (this.screen != null)
        {
            Destroy(this.screen);
            this.screen = null;
        }
    }

    public enum TailDirection
    {
        Left,
        Right,
        Up,
        Down,
        AutoLeftRight,
        AutoUpDown,
        Auto
    }

    [Serializable]
    public class Config
    {
        public float timeout;
        /// <summary>
        /// Defaults to a downward tail, layout-controlled size and no timeout.
        /// </summary>
        public TailDirection tailDirection = TailDirection.Down;
        public int fixedWidth = -1;
        public int fixedHeight = -1;
    }
}
