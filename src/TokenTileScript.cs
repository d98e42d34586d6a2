using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tile of one evolution token: its icon and a count. Populate with an amount marks the tile
/// "not enough" when the player holds fewer. A click calls OnClickCallback.
/// </summary>
public class TokenTileScript : MonoBehaviour
{
	public delegate void OnClickDelegate(TokenTileScript tile);

	/// <summary>
	/// Normal shows the player's stock in StackCount; DisplayOnly leaves StackCount to the screen.
	/// </summary>
	public TokenTileMode TileMode = TokenTileMode.Normal;

	public Image TokenImage;
	public Text StackCount;
	public Text NameText;
	public GameObject NotEnoughGroup;
	public Color GrayoutColor = new Color(0.4f, 0.4f, 0.4f, 1f);
	public UITweenController ConsumeTween;

	public event OnClickDelegate OnClickCallback;

	/// <summary>
	/// The token shown.
	/// </summary>
	public TokenData Token { get; private set; }

	/// <summary>
	/// The amount asked for; 0 when none is.
	/// </summary>
	public int Amount { get; private set; }

	void Awake()
	{
		Button button = GetComponent<Button>();
		if (button != null)
		{
			button.onClick.AddListener(OnClick);
		}
	}

	/// <summary>
	/// Shows the token; with an amount above 0 the tile is marked when the player holds fewer.
	/// </summary>
	public void Populate(TokenData token, int amount = 0)
	{
		Token = token;
		Amount = amount;
		int owned = 0;
		if (token != null)
		{
			Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Tokens.TryGetValue(token, out owned);
			if (TokenImage != null)
			{
				LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(token.TokenTexture, TokenImage, null, null, false, true);
			}
			if (NameText != null)
			{
				NameText.text = LORNETIALocalization.Get(token.Name);
			}
		}
		if (TileMode == TokenTileMode.Normal && StackCount != null)
		{
			StackCount.text = owned.ToString();
		}
		if (NotEnoughGroup != null)
		{
			NotEnoughGroup.SetActive(amount > 0 && owned < amount);
		}
		SetGrayoutImage(false);
	}

	/// <summary>
	/// Greys the token's icon out, or gives it back its colours.
	/// </summary>
	public void SetGrayoutImage(bool grayout)
	{
		if (TokenImage != null)
		{
			TokenImage.color = grayout ? GrayoutColor : Color.white;
		}
	}

	public void PlayConsumeTween()
	{
		if (ConsumeTween != null)
		{
			ConsumeTween.Play();
		}
	}

	public void OnClick()
	{
		if (OnClickCallback != null)
		{
			OnClickCallback(this);
		}
	}
}
