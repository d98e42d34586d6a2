/*
 * Shows a reward popup on the map and flies it into the bottom menu. Populate picks faction XP or
 * hard currency, with None treated as faction XP. It recolours the texts and icons, sets or hides
 * the amount, then starts PresentationWait. That coroutine waits until no slide show or loading
 * screen singleton exists, waits the given delay, plays the show tween, and after 1.75 seconds
 * calls ShowTweenCallback, which chains ItemTransitionWait and then ItemMoveSequence. The sequence
 * ends by pulsing and closing the bottom menu item and destroying this object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MapExperienceController : MonoBehaviour
{
    // Enum Types
    public enum RewardType
    {
        None = 0,
        FactionXP,
        HardCurrency,
    }


    [Header("Earned Item Presentation")]
    [SerializeField] private GameObject extrasRoot;
    [SerializeField] private LORNETIAText textAmount;
    [SerializeField] private Image imageItem;
    [SerializeField] private Image imageGlow;
    [SerializeField] private Text[] colorizeTexts;


    [Header("Configurations")]
    [SerializeField] private Sprite FactionXPSprite;
    [SerializeField] private Color  FactionXPTextColor;
    [SerializeField] private Sprite HardCurrencySprite;
    [SerializeField] private Color HardCurrencyTextColor;


    [Header("Tweens")]
    [SerializeField] private UITweenController showTween;
    [SerializeField] private UITweenController hideTween;
    [SerializeField] private UITweenController transitionTween;
    [SerializeField] private float transitionWaitTime;


    /// <summary>
    /// The bottom menu slot the popup flies to. ConfigureReward sets it, and it is used for the
    /// position, open, pulse and close calls.
    /// </summary>
    private BottomMenuController.MapExperienceType currentExperienceType;


    public RewardType rewardType = RewardType.None;

    public void Populate(float _wait, int _amount, RewardType _rewardType = RewardType.None)
    {
      
        if (_rewardType == RewardType.None)
        {
            rewardType = RewardType.FactionXP;
        }
        else
        {            
            rewardType = _rewardType;
        }

        ConfigureReward();

        if (_amount < 1)
        {
            // Nothing earned; hides the amount display for the XP/Currency reward
            extrasRoot.SetActive(false);
        }
        else
        {
            extrasRoot.SetActive(true);
            textAmount.text = _amount.ToString();
        }

        StartCoroutine(PresentationWait(_wait));
    }

    private void ConfigureReward()
    {
        if (rewardType == RewardType.FactionXP)
        {
            currentExperienceType = BottomMenuController.MapExperienceType.FactionXP;
            foreach (Text e in colorizeTexts)
            {
                e.color = FactionXPTextColor;
            }
            imageItem.sprite = FactionXPSprite;
            // The glow sits halfway between white and the text colour; with t = 0.5 each channel
            // is the average, so a red channel of 0 becomes 0.5.
            imageGlow.color = Color.Lerp(Color.white, FactionXPTextColor, 0.5f);
        }
        else
        {
            // Every reward that is not faction XP, including hard currency, targets the Mail slot
            // of the bottom menu.
            currentExperienceType = BottomMenuController.MapExperienceType.Mail;
            foreach (Text e in colorizeTexts)
            {
                e.color = HardCurrencyTextColor;
            }
            imageItem.sprite = HardCurrencySprite;
            imageGlow.color = Color.Lerp(Color.white, HardCurrencyTextColor, 0.5f);
        }
    }

    private IEnumerator PresentationWait(float _time)
    {
        // Polls once per frame, so the popup cannot start while a slide show or loading screen
        // singleton exists.
        while (Singleton<SlideShowController>.HasInstance || Singleton<LoadingScreenController>.HasInstance)
        {
            yield return null;
        }

        yield return new WaitForSeconds(_time);
        showTween.Play();

        // Fixed pause after the show tween starts, before the transition toward the bottom menu
        // begins.
        yield return new WaitForSeconds(1.75f);

        ShowTweenCallback();
    }

    private IEnumerator ItemMoveSequence(Vector3 _start, Vector3 _end, float _time)
    {
        float elapsed = 0f;
        float rate = 0f;
        // The last frame can push elapsed past _time, which gives a rate above 1; Lerp clamps it,
        // and the position is snapped to _end after the loop.
        while (elapsed <= _time)
        {
            elapsed += Time.deltaTime;
            rate = elapsed / _time;
            // Squaring sin(x·π/2) gives (1 − cos πx)/2, an ease-in-out curve: at x = 0.25 the rate
            // is about 0.146, at 0.5 it is 0.5, and at 1 it is 1.
            rate = Mathf.Sin(rate * Mathf.PI * 0.5f);
            rate *= rate;
            Vector3 newpos = Vector3.Lerp(_start, _end, rate);
            gameObject.transform.position = newpos;
            yield return null;
        }

        gameObject.transform.position = _end;

        if (Singleton<BottomMenuController>.HasInstance)
        {
            Singleton<BottomMenuController>.Instance.PulseMapExpMenuItem(currentExperienceType);
        }
        
        // Leaves the pulse visible for 0.45 seconds before the menu item closes.
        yield return new WaitForSeconds(0.45f);

        if (Singleton<BottomMenuController>.HasInstance)
        {
            Singleton<BottomMenuController>.Instance.CloseMapExpMenuItem(currentExperienceType);
        }

        // Destroys the whole popup object, which also ends any coroutines running on it.
        Destroy(gameObject);
    }



    public void ShowTweenCallback()
    {
        // Passed as _time to ItemTransitionWait: the gap between opening the menu item and playing
        // the hide tween.
        float waitTime = 0.3f;
        // Unity cannot start a coroutine on an inactive object, so the transition is skipped when
        // the popup is inactive.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(ItemTransitionWait(waitTime));
        }
    }

    private IEnumerator ItemTransitionWait(float _time)
    {
        // First waits the inspector-set transitionWaitTime, then later the 0.3-second _time.
        yield return new WaitForSeconds(transitionWaitTime);
        if (transitionTween != null)
        {
            transitionTween.Play();
        }

        Vector3 start = transform.position;
        // End defaults to the start, so without a bottom menu the item stays in place until it is
        // destroyed.
        Vector3 end = start;
        Vector3 endOffset = Vector3.zero;

        if (Singleton<BottomMenuController>.HasInstance)
        {
            end = Singleton<BottomMenuController>.Instance.GetMapExpMenuItemPosition(currentExperienceType);
        }

        if (Singleton<BottomMenuController>.HasInstance)
        {
            Singleton<BottomMenuController>.Instance.OpenMapExpMenuItem(currentExperienceType);
        }

        yield return new WaitForSeconds(_time);

        hideTween.Play();

        StartCoroutine(ItemMoveSequence(start, end, 0.25f));
    }
}
