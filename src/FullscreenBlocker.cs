/*
 * Shows or hides one root object, ignoring calls when none is assigned.
 */
using UnityEngine;

public class FullscreenBlocker : Singleton<FullscreenBlocker>
{
	[SerializeField] private GameObject mRoot;

	public void SetActive(bool _tf) {
		if (mRoot != null) {
			mRoot.SetActive(_tf);
		}
	}
}
