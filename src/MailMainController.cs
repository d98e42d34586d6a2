using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The mail screen's controller. It keeps the sprites of the inbox tiles' banners by texture
/// name (TextureDict), so a tile whose banner is known shows it at once; the sprites go with the
/// screen.
/// </summary>
public class MailMainController : Singleton<MailMainController>
{
	/// <summary>
	/// Banner sprites by the name they are loaded under (e.g. "UI" + an event's inbox texture).
	/// </summary>
	public Dictionary<string, Sprite> TextureDict = new Dictionary<string, Sprite>();

	protected override void OnDestroy()
	{
		base.OnDestroy();
		TextureDict.Clear();
	}
}
