using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One poster row: a card that recruits a wrestler (WrestlerID) or, used on one the player
/// already has, gives training points. Rarity is its star count. A poster with no wrestler is a
/// training-point poster of its ability colour.
/// </summary>
public class PosterData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// Localization key of the poster's name.
	/// </summary>
	public string Name { get; private set; }

	/// <summary>
	/// Resource name of the poster art.
	/// </summary>
	public string PosterTexture { get; private set; }

	public int Rarity { get; private set; }

	/// <summary>
	/// The wrestler row the poster recruits; empty for a poster that only gives training points.
	/// </summary>
	public string WrestlerID { get; private set; }

	/// <summary>
	/// Training points the poster gives.
	/// </summary>
	public int TrainingPoint { get; private set; }

	/// <summary>
	/// The gem colour of the moves the poster's training points go to.
	/// </summary>
	public GemType AbilityColor { get; private set; }

	/// <summary>
	/// Soft currency the player gets for selling the poster.
	/// </summary>
	public float PosterSellValue { get; private set; }

	/// <summary>
	/// The level the recruited wrestler starts at.
	/// </summary>
	public int Level { get; private set; }

	/// <summary>
	/// The wrestler the poster recruits, or null when it recruits none.
	/// </summary>
	public WrestlerData WrestlerToRecruit
	{
		get { return string.IsNullOrEmpty(WrestlerID) ? null : WrestlerDataManager.Instance.GetData(WrestlerID, true); }
	}

	/// <summary>
	/// Whether the poster only gives training points (it recruits no wrestler).
	/// </summary>
	public bool IsTPPoster()
	{
		return WrestlerToRecruit == null;
	}

	/// <summary>
	/// The poster's star count: the row's Rarity, or the recruited wrestler's rarity when the row
	/// gives none.
	/// </summary>
	public int GetPosterRarity()
	{
		if (Rarity > 0)
		{
			return Rarity;
		}
		WrestlerData wrestler = WrestlerToRecruit;
		return wrestler != null ? wrestler.Rarity : 0;
	}

	/// <summary>
	/// The colour that texts and banners of the poster are tinted with: its ability colour.
	/// </summary>
	public Color GetPosterColorForText()
	{
		return Singleton<SharedSpritesHolder>.Instance.GetGemColor(AbilityColor);
	}

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		Name = TFUtils.LoadString(dict, "Name", string.Empty);
		PosterTexture = TFUtils.LoadString(dict, "PosterTexture", string.Empty);
		Rarity = TFUtils.LoadInt(dict, "Rarity", 0);
		WrestlerID = TFUtils.LoadString(dict, "WrestlerID", string.Empty);
		TrainingPoint = TFUtils.LoadInt(dict, "TrainingPoint", 0);
		PosterSellValue = TFUtils.LoadFloat(dict, "PosterSellValue", 0f);
		Level = Math.Max(1, TFUtils.LoadInt(dict, "Level", 1));

		GemType color;
		string colorText = TFUtils.LoadString(dict, "AbilityColor", string.Empty);
		AbilityColor = !string.IsNullOrEmpty(colorText) && Enum.TryParse(colorText, true, out color) ? color : GemType.None;
	}
}
