/*
 * Builds grab bag records from a dictionary and links each bag to pool records by id, each with a
 * weight.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public struct GrabBagPoolWeight
{
	public GrabBagPoolData data;
	public int weight;
}

public partial class GrabBagData : DuckableData
{
	public static GrabBagData[] allData;

	public static void DisposeAllData()
	{
		GrabBagData.allData = null;
	}

	public new string Name;

	public List<GrabBagPoolWeight> grabBagpoolWeights	= new List<GrabBagPoolWeight>();
	
	/// <summary>
	/// A missing key throws here, and so does a value of another type, such as a weight boxed as a
	/// long.
	/// </summary>
	public override void Init(Dictionary<string, object> kvs)
	{
		Name = (string) kvs["name"];
		id = (string) kvs["id"];
		description = (string) kvs["description"];
		icon = (Texture2D) kvs["logo_icon"];
		
		var poolWeightsKVs = (List<object>) kvs["pools"];
		foreach(Dictionary<string, object> poolKV in poolWeightsKVs)
		{
			var poolId = (string) poolKV["id"];
			int weight = (int) poolKV["weight"];
			
			// First throws when no loaded pool has this uniqueKey, so the pools must be loaded
			// before the bags.
			GrabBagPoolData pool = GrabBagPoolData.allData.First( x => x.uniqueKey == poolId);
			
			grabBagpoolWeights.Add( new GrabBagPoolWeight{ data = pool, weight = weight});
		}
	}
}
