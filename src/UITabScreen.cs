using UnityEngine;

/// <summary>
/// The content of one tab of a UITabManager. Setup runs once, the first time the tab opens; Populate
/// runs each time it opens, with the screen info its tab controller gives; OnIntroFinished when the
/// tab's show tween has finished; Cleanup when the tab is closed.
/// </summary>
public class UITabScreen : MonoBehaviour
{
	public virtual void Setup()
	{
	}

	public virtual void Populate(UIScreen.ScreenInfo info)
	{
	}

	public virtual void OnIntroFinished()
	{
	}

	/// <summary>
	/// A closed tab leaves nothing of its own running: its coroutines are stopped.
	/// </summary>
	public virtual void Cleanup()
	{
		StopAllCoroutines();
	}
}
