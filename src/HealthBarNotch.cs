/*
 * Shows the notch image in white, or fully transparent when notchInvisible is set.
 */
using UnityEngine;
using UnityEngine.UI;


public class HealthBarNotch : MonoBehaviour
{
	public Image notchImage;

	public void Init(bool notchInvisible, float fillAmount = 0)
	{
		if (notchImage != null)
		{
			notchImage.color = notchInvisible ? new Color(0, 0, 0, 0) : Color.white;
		}
	}
}
