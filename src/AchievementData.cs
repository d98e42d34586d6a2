#define DEBUG_ACHIEVEMENT_ENTRY

using UnityEngine;

public enum AchievementResetType
{
	Never,
	Daily 
}

public enum AchievementCategoryType
{ 
	OSAchievement,
	GameAchievement,
	FactionMileStone,
}

public enum AchievementConditionType
{
	None,
	Join_Alliance,
	Heal_Help,
	Login,
	Win_PVE,
	Win_PVP,
	AwakenWrestler,
	Currency,
	LeagueProgress,
	Daily_Win_PVE,
	Daily_Heal_Help,
	Roster_Size,
}

public class AchievementData : DuckableData 
{
	static protected AchievementData[] _allDatas = new AchievementData[0];
	static new public AchievementData[] allDatas{ get{ return _allDatas;} set{ _allDatas = value; } }
	
	public string key;
	public string description;
	public Texture2D icon;

	public new string notes;

	public AchievementResetType achievementResetType;
	public AchievementCategoryType achievementCategoryType;
	public AchievementConditionType conditionType;
	
	public string stringValue;
	public int numericValue;

	public string authenticationImageFile;
	public string authenticationIconFile;

	public string authenticationDescription;
	
	public int rewardRuby;
	public int eligibilityValue;

	public bool isPromoted;

	#region Load XML Data
	new public static AchievementData FromXml( XmlReader reader )
	{
		AchievementData data = new AchievementData() ;
		data.id = reader["id"];
		data.Name = reader["fc_name"];
		data.key = reader.TryGetString("key" );
		data.description = reader["description"];

		data.achievementResetType = reader.FromAttribute( "reset_type", AchievementResetType.Never );
		data.achievementCategoryType = reader.FromAttribute( "category", AchievementCategoryType.OSAchievement );
		data.conditionType = reader.FromAttribute( "task_type", AchievementConditionType.None );

		if( !reader.TryGetString("string_value", out data.stringValue) )
		{
			data.stringValue = "";
		}
	
		data.numericValue = reader.TryGetInt( "int_value" );

		data.eligibilityValue = reader.TryGetInt("eligibility_value");

		data.authenticationImageFile = reader.TryGetString( "authentication_image" );
		data.authenticationIconFile = reader.TryGetString( "authenticate_icon" );

		data.authenticationDescription = reader.TryGetString( "authenticate_description" );

		data.rewardRuby = reader.TryGetInt( "reward_ruby" );

		data.isPromoted = reader["is_promoted"] == "1" ;
		data.notes = reader["notes"];
		
		#if DEBUG_ACHIEVEMENT_ENTRY
		data.EmitKeyValueLogs( data.GetType().ToString() );
		#endif
		
		return data;
	}
	#endregion
}
