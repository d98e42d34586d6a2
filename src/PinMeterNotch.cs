/*
 * Drives one pin meter notch: its colour, its pinned flag and the timed "X n" number or pin-state
 * display. ShowMatchCount restarts a per-notch coroutine. On a normal notch the coroutine shows
 * the number and hides it after one second, while a pin notch keeps its pin state shown until
 * HideMatchCount. The matchCountShown flag records whether a show tween has played, and PinMeter
 * polls it before moving the bar.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PinMeterNotch : MonoBehaviour
{
    public bool pinned { get; private set; }

    // Keep a reference to the image to tween it!
    public Image notchImage;
    public Text matchCountText;
    public UITweenController showComboCountTween;
    public UITweenController hideComboCountTween;
    public UITweenController showPinStateActiveTween;
    public UITweenController hidePinStateActiveTween;

    /// <summary>
    /// Set only when the matching show tween exists and has played, and cleared only when a hide
    /// tween plays.
    /// </summary>
    private bool matchCountShown = false;
    /// <summary>
    /// Holds the running show coroutine so a new call can stop it first.
    /// </summary>
    private Coroutine mShowMatchRot;

    public void Init(bool _pinned, Color c)
    {
        pinned = _pinned;

        if (notchImage != null)
        {
            notchImage.color = c;
        }

        UpdateMatchCountText(0);
    }

    public void UpdateMatchCountText(int matchCount)
    {
        if (matchCountText != null)
        {
            // Zero or below shows nothing, and 3 shows "X3".
            if (matchCount <= 0)
            {
                matchCountText.text = string.Empty;
            }
            else
            {
                matchCountText.text = "X" + matchCount;
            }
        }
    }

    public void ShowMatchCount(int matchCount, bool flipped)
    {
        // Stopping the previous coroutine keeps its pending one-second hide from cutting the new
        // number short.
        if (mShowMatchRot != null)
        {
            StopCoroutine(mShowMatchRot);
        }
        mShowMatchRot = StartCoroutine(ShowMatchCountCoroutine(matchCount, flipped));
    }

    IEnumerator ShowMatchCountCoroutine(int matchCount, bool flipped)
    {
        // Rotate!
        if (flipped)
        {
            // A negative x scale mirrors the notch horizontally when the meter moved upward.
            transform.localScale = new Vector3(-1, 1, 1);
        }
        else
        {
            transform.localScale = Vector3.one;
        }

        // A pin notch shows its pin state without a number and keeps it, and a normal notch hides
        // its number after one second.
        if (pinned)
        {
            UpdateMatchCountText(0);
            if (!matchCountShown && showPinStateActiveTween != null)
            {
                showPinStateActiveTween.Play();
                matchCountShown = true;
            }
            yield return null;
        }
        else
        {
            UpdateMatchCountText(matchCount);
            // The show tween plays only if not already shown, so repeated calls within the second
            // just change the text and restart the timer.
            if (!matchCountShown && showComboCountTween != null)
            {
                showComboCountTween.Play();
                matchCountShown = true;
            }
            yield return new WaitForSeconds(1.0f);
            HideMatchCount();
        }
        mShowMatchRot = null;
    }

    public void HideMatchCount()
    {
        if (mShowMatchRot != null)
        {
            StopCoroutine(mShowMatchRot);
        }

        // Each kind of notch hides only the state its own show path opened.
        if (pinned)
        {
            if (matchCountShown && hidePinStateActiveTween != null)
            {
                hidePinStateActiveTween.Play();
                matchCountShown = false;
            }
        }
        else
        {
            if (matchCountShown && hideComboCountTween != null)
            {
                hideComboCountTween.Play();
                matchCountShown = false;
            }
        }
    }

    public bool IsMatchCountShown()
    {
        return matchCountShown;
    }
}
