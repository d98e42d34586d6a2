/*
 * Holds inspector-assigned tally objects, checkmarks and show/hide tweens; it has no behavior of
 * its own.
 */
using UnityEngine;

public class AbilityTallyGroup : MonoBehaviour
{
	public GameObject[] tallyObjects;

	public GameObject[] checkmarks;

	public UITweenController[] showTween;

	public UITweenController[] hideTween;
}
