using System.Collections;
using UnityEngine;

/// <summary>
/// The faction feud's information modals (frontEnd_factionfeud_modals). The screen info's
/// "modalMode" (a modalModes) picks the panel shown; the others are hidden.
/// </summary>
public class FactionFeudModalsScript : UIScreen
{
	public enum modalModes
	{
		feudRules,
	}

	/// <summary>
	/// The panel of each mode, in modalModes order.
	/// </summary>
	public GameObject[] modalRoots;

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		modalModes modalMode = info != null ? info.TryGet<modalModes>("modalMode") : modalModes.feudRules;
		if (modalRoots != null)
		{
			for (int i = 0; i < modalRoots.Length; i++)
			{
				if (modalRoots[i] != null)
				{
					modalRoots[i].SetActive(i == (int)modalMode);
				}
			}
		}
		return base.PushRoutine(info);
	}
}
