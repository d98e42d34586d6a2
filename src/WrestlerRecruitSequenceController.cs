using UnityEngine;

/// <summary>
/// Runs the presentation of a newly recruited wrestler in the recruit scene (made by
/// WrestlerRecruitSceneLoader). Populate sets it up for a poster's wrestler; it is shown from under
/// the black fade: at once when Populate is called with the screen already covered, else by
/// FinishPopulate once the caller has covered it. Showing it fades the cover out; the presentation
/// ends (the scene is hidden) when the player continues or skips it on the display.
/// </summary>
public class WrestlerRecruitSequenceController : MonoBehaviour
{
	/// <summary>
	/// Played by the screens that start a recruit, as it begins.
	/// </summary>
	public AudioClip RecruitStartSound;

	/// <summary>
	/// The presentation's objects, shown while it runs (the controller's own object when empty).
	/// </summary>
	public GameObject sceneRoot;

	private PosterData m_Poster;

	private bool m_Showing;

	/// <summary>
	/// The controller of the recruit scene, making the scene when it is not there yet (a bare
	/// controller under the loader when there is no scene to make).
	/// </summary>
	public static WrestlerRecruitSequenceController Instance
	{
		get
		{
			WrestlerRecruitSceneLoader loader = Singleton<WrestlerRecruitSceneLoader>.Instance;
			WrestlerRecruitSequenceController controller = loader.GetController();
			if (controller == null)
			{
				GameObject go = new GameObject(typeof(WrestlerRecruitSequenceController).Name);
				go.transform.SetParent(loader.transform, false);
				controller = go.AddComponent<WrestlerRecruitSequenceController>();
			}
			return controller;
		}
	}

	/// <summary>
	/// Sets the presentation up for the poster's wrestler, replacing one not yet shown.
	/// </summary>
	public void Populate(PosterData poster)
	{
		m_Poster = poster;
		m_Showing = false;
		if (IsCoveredByFade())
		{
			FinishPopulate();
		}
	}

	/// <summary>
	/// Shows the presentation set up by Populate and fades the black cover out. Does nothing when
	/// there is none or it is shown already.
	/// </summary>
	public void FinishPopulate()
	{
		if (m_Poster == null || m_Showing)
		{
			return;
		}
		m_Showing = true;
		GetSceneRoot().SetActive(true);
		WrestlerRecruitDisplayController.Instance.Show(m_Poster.WrestlerToRecruit, OnDisplayFinished);
		Singleton<ScreenFadeController>.Instance.HideBlackFade(null, false);
	}

	private void OnDisplayFinished()
	{
		m_Poster = null;
		m_Showing = false;
		if (sceneRoot != null)
		{
			sceneRoot.SetActive(false);
		}
	}

	private GameObject GetSceneRoot()
	{
		return sceneRoot != null ? sceneRoot : gameObject;
	}

	/// <summary>
	/// True while the black fade fully covers the screen.
	/// </summary>
	private static bool IsCoveredByFade()
	{
		if (!Singleton<ScreenFadeController>.HasInstance)
		{
			return false;
		}
		UnityEngine.UI.Image panel = Singleton<ScreenFadeController>.Instance.BlackPanel;
		return panel != null && panel.gameObject.activeInHierarchy && panel.color.a >= 0.99f;
	}
}
