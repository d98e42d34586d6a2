/*
 * Holds one quest's gem weights, read from a string-keyed dictionary as an integer per gem colour
 * plus a loot-box weight. Populate must run before any lookup: it fills the private fields and
 * copies each one into a GemType-keyed map, which GetAlternatedWeightByGemType then reads.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlternateGemWeightData : ILoadableData
{
	private string _ID;
	private int _BlackGemWeight;
	private int _RedGemsWeight;
	private int _PurpleGemsWeight;
	private int _BlueGemsWeight;
	private int _YellowGemsWeight;
	private int _GreenGemsWeight;
	private int _LootBoxGemsWeight;

	/// <summary>
	/// Stays empty until Populate runs, so a lookup made before then throws KeyNotFoundException.
	/// </summary>
	public Dictionary<GemType, int> AlternatedGemWeights = new Dictionary<GemType, int>();

	public AlternateGemWeightData()
	{
	}

	public string ID
	{
		get
		{
			return _ID;
		}
	}

	public int BlackGemWeight
	{
		get
		{
			return _BlackGemWeight;
		}
	}
	
	public int RedGemWeight
	{
		get
		{
			return _RedGemsWeight;
		}
	}
	
	public int PurpleGemWeight
	{
		get
		{
			return _PurpleGemsWeight;
		}
	}
	
	public int BlueGemWeight
	{
		get
		{
			return _BlueGemsWeight;
		}
	}
	
	public int YellowGemWeight
	{
		get
		{
			return _YellowGemsWeight;
		}
	}
	
	public int GreenGemWeight
	{
		get
		{
			return _GreenGemsWeight;
		}
	}

	public int LootBoxGemWeight
	{
		get
		{
			return _LootBoxGemsWeight;
		}
	}

	public void Populate(Dictionary<string, object> dict)
	{
		_ID = TFUtils.LoadString(dict, "QuestID");
		_BlackGemWeight = TFUtils.LoadInt(dict, "a1");
		_RedGemsWeight = TFUtils.LoadInt(dict, "a2");
		_PurpleGemsWeight = TFUtils.LoadInt(dict, "a3");
		_BlueGemsWeight = TFUtils.LoadInt(dict, "a4");
		_YellowGemsWeight = TFUtils.LoadInt(dict, "a5");
		_GreenGemsWeight = TFUtils.LoadInt(dict, "a6");
		_LootBoxGemsWeight = TFUtils.LoadInt(dict, "b1");

		// Add throws ArgumentException on a key already present, so a second Populate call on the
		// same instance fails here rather than overwriting the weights.
		AlternatedGemWeights.Add(GemType.Black, _BlackGemWeight);
		AlternatedGemWeights.Add(GemType.Red, _RedGemsWeight);
		AlternatedGemWeights.Add(GemType.Purple, _PurpleGemsWeight);
		AlternatedGemWeights.Add(GemType.Blue, _BlueGemsWeight);
		AlternatedGemWeights.Add(GemType.Yellow, _YellowGemsWeight);
		AlternatedGemWeights.Add(GemType.Green, _GreenGemsWeight);
		AlternatedGemWeights.Add(GemType.Loot, _LootBoxGemsWeight);
	}

	public int GetAlternatedWeightByGemType(GemType gemType)
	{
		// None and Rainbow are never stored and give 0; any other type without an entry throws
		// KeyNotFoundException.
		if(gemType == GemType.None || gemType == GemType.Rainbow)
		{
			return 0;
		}

		return AlternatedGemWeights[gemType];
	}

	public void AutoAlternateWeightCompensateForZerosExceptLoot()
	{
	}
}
