using System.Collections;
using UnityEngine;

/// <summary>
/// Shared coroutines that screens run through StartCoroutine.
/// </summary>
public class WPUtility : Singleton<WPUtility>
{
	/// <summary>
	/// One step of a rotating display: fades fadeOut from its alpha to 0 while fadeIn goes from its
	/// alpha to maxAlpha over fadeDuration seconds, then waits stayVisibleDuration. With crossFade
	/// false the fade-out finishes before the fade-in starts (each taking fadeDuration). Either
	/// group may be null (the first step has nothing to fade out); the same group passed as both is
	/// simply brought to maxAlpha.
	/// </summary>
	public IEnumerator FadeCancas(float maxAlpha, CanvasGroup fadeOut, CanvasGroup fadeIn, float fadeDuration, float stayVisibleDuration, bool crossFade)
	{
		if (fadeOut == fadeIn)
		{
			fadeOut = null;
		}

		if (crossFade)
		{
			yield return StartCoroutine(Fade(fadeOut, 0f, fadeIn, maxAlpha, fadeDuration));
		}
		else
		{
			yield return StartCoroutine(Fade(fadeOut, 0f, null, 0f, fadeDuration));
			yield return StartCoroutine(Fade(null, 0f, fadeIn, maxAlpha, fadeDuration));
		}

		if (stayVisibleDuration > 0f)
		{
			yield return new WaitForSeconds(stayVisibleDuration);
		}
	}

	/// <summary>
	/// Moves each given group from its current alpha to its target over duration seconds, ending on
	/// the targets exactly.
	/// </summary>
	private IEnumerator Fade(CanvasGroup a, float targetA, CanvasGroup b, float targetB, float duration)
	{
		float startA = a != null ? a.alpha : 0f;
		float startB = b != null ? b.alpha : 0f;
		float elapsed = 0f;
		while (elapsed < duration)
		{
			float t = elapsed / duration;
			if (a != null)
			{
				a.alpha = Mathf.Lerp(startA, targetA, t);
			}
			if (b != null)
			{
				b.alpha = Mathf.Lerp(startB, targetB, t);
			}
			yield return null;
			elapsed += Time.deltaTime;
		}
		if (a != null)
		{
			a.alpha = targetA;
		}
		if (b != null)
		{
			b.alpha = targetB;
		}
	}
}
