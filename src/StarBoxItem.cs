/*
 * Plays a star's show tween and, when it finishes, spawns a short-lived particle effect under the
 * activated star item; Reset returns the star to a hidden, empty state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class StarBoxItem : MonoBehaviour
{
	public GameObject CurrentStarEffectPrefab
	{
		get;
		set;
	}

	[SerializeField]
	UITweenController ShowStarTween;

	[SerializeField]
	UITweenController HideStarTween;

	[SerializeField]
	public GameObject ActivatedStarItem;

	[SerializeField]
	RectTransform ActivatedStarItemRectTransform;

	/// <summary>
	/// Clears earlier finish handlers first so repeated plays trigger the effect only once per
	/// play.
	/// </summary>
	public void PlayStarEffect()
	{
		ShowStarTween.OnFinished.RemoveAll(item => item != null);
		ShowStarTween.PlayWithCallback(OnStarTweenFinished, true);
	}

	void OnStarTweenFinished()
	{
		if (CurrentStarEffectPrefab != null)
		{
			// Nothing spawns unless CurrentStarEffectPrefab is set; the copy sits at local x -7
			// and is destroyed one second later.
			GameObject newStarEffect = ActivatedStarItem.InstantiateAsChild(CurrentStarEffectPrefab);
			newStarEffect.transform.localPosition = new Vector3(-7f, 0f, 0f);
			newStarEffect.transform.localScale = Vector3.one;
			newStarEffect.transform.localRotation = Quaternion.Euler(Vector3.zero);
			newStarEffect.GetComponent<ParticleSystem>().Play();
			StartCoroutine(RemoveEffect(newStarEffect));
		}
	}

	IEnumerator RemoveEffect(GameObject effect)
	{
		yield return new WaitForSeconds(1);
		Destroy(effect.gameObject);
	}

	/// <summary>
	/// Zero scale hides the star item, and all spawned effects are destroyed before the show tween
	/// is rewound.
	/// </summary>
	public void Reset()
	{
		ActivatedStarItemRectTransform.localPosition = Vector3.zero;
		ActivatedStarItemRectTransform.localScale = Vector3.zero;
		ActivatedStarItem.transform.DestroyAllChildren();
		if (ActivatedStarItem != null && ActivatedStarItem.activeSelf)
		{
			iTween.Stop(ActivatedStarItem);
		}
		ActivatedStarItem.SetActive(false);
		ShowStarTween.ResetToBeginning();
	}
}
