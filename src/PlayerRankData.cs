using UnityEngine;

public partial class PlayerRankData : DuckableData 
{
	static protected PlayerRankData[] _allDatas = new PlayerRankData[0];
	static new public PlayerRankData[] allDatas{ get{ return _allDatas;} set{ _allDatas = value; } }
	
	public int level;
	public int expThreshold;
	
	public int maxHealth;
	public int maxMovePoint;
	
	public int maxTP;				//1.15 FORFEIT_BUTTON: limit TP
	public int maxStamina;			//1.16 ACE_CHALLENGE: limit
	public int maxCashBagSlot;		//1.16 ACE_CHALLENGE
	
	public int faitionSplitCount;	//1.16 FACTION_INTEGRATION
	
		
	#region Load XML Data
	new public static PlayerRankData FromXml(XmlReader reader)
	{
		PlayerRankData data = new PlayerRankData() ;
		data.id = reader["id"];
		data.Name = "Rank" + data.id;
		data.description = string.Format(Localizer.Get("rank_up_message") , data.id);
		
		data.level = reader.TryGetInt("level");
		data.expThreshold = reader.TryGetInt("exp_threshold");

		data.maxHealth = reader.TryGetInt("max_health");
		data.maxMovePoint = reader.TryGetInt("max_movepoint");
		
		data.maxTP = reader.TryGetInt("max_tp");
		data.maxStamina = reader.TryGetInt("max_stamina");
		data.maxCashBagSlot = reader.TryGetInt("max_cash_bag_slot");
		
		data.faitionSplitCount = reader.TryGetInt("faction_split_count");
		
		#if DEBUG
		data.EmitKeyValueLogs( data.GetType().ToString() );
		#endif
		
		return data;
	}
	#endregion
}//end class PlayerRank
