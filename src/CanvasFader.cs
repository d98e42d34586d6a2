/*
 * Fades a CanvasGroup from its starting alpha to zero, then back again, after which the component
 * destroys itself. Init reuses an existing group and records its alpha, or adds a group and fades
 * from 1. FadeBackIn does not call Init, so FadeStart should run first.
 */
using UnityEngine;
using System.Collections;

public class CanvasFader : MonoBehaviour {

	public CanvasGroup TargetCanvasGroup;

	bool mHadAlready = false;
	bool mInitDone = false;

	float mStartAlpha = 1.0f;

	public void Init() {
		if (!mInitDone) {
			TargetCanvasGroup = GetComponent<CanvasGroup>();
			if (TargetCanvasGroup == null) {
				TargetCanvasGroup = gameObject.AddComponent<CanvasGroup>();
			} else {
				mHadAlready = true;
				mStartAlpha = TargetCanvasGroup.alpha;
			}
		}

		mInitDone = true;
	}

	public void FadeStart(float time) {
		Init();
		StartCoroutine(FadeStartCo(time));
	}


	IEnumerator FadeStartCo (float duration) {
		float time = 0;
		float rate = 0;
				
		while(rate < 1) {
			time += Time.deltaTime;				
			rate = time/duration;				
			// Lerp clamps the rate, so the final frame lands exactly on zero. For example,
			// starting alpha 1 with a 0.5 s duration and 0.2 s elapsed gives rate 0.4 and alpha
			// 0.6.
			float val = Mathf.Lerp(mStartAlpha, 0.0f, rate);
		
			TargetCanvasGroup.SetAlpha(val);
			
			yield return null;
		}
	}

	public void FadeBackIn(float time) {
		StartCoroutine(FadeBackInCo(time));
	}

	IEnumerator FadeBackInCo (float duration) {
		float time = 0;
		float rate = 0;
				
		while(rate < 1) {
			time += Time.deltaTime;				
			rate = time/duration;				
			float val = Mathf.Lerp(0.0f, mStartAlpha, rate);
		
			TargetCanvasGroup.SetAlpha(val);
			
			yield return null;
		}

		// A group that Init added is removed, while one that existed before keeps its restored
		// alpha.
		if (!mHadAlready)
			DestroyImmediate(TargetCanvasGroup);

		Destroy(this);
	}

}
