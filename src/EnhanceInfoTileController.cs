using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One tile of the superstar enhance popup: an improvement's icon, title and body text.
/// </summary>
public class EnhanceInfoTileController : MonoBehaviour
{
	[SerializeField]
	private Image Icon;

	[SerializeField]
	private Text Title;

	[SerializeField]
	private Text Body;

	public void Populate(Sprite icon, string title, string body)
	{
		Icon.sprite = icon;
		Title.text = title;
		Body.text = body;
	}
}
