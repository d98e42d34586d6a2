#define DEBUG_ABILITY
using UnityEngine;
using System;

public enum AbilityAnimTriggerCTG{
	OldSchool,
	TornadoDDT,
	Bulldog,
	Belly2Back_Superplex,
	Superplex,
	DiamondDust,
	MonkeyFlip,
	Belly2BellySuperplex,
	SuperFrankensteiner,
	MuscleBuster,
	AvalancheTwistOfFate,
}
public enum AbilityAnimTriggerGTC{
	One23Kick,
	ShatteredDreams,
	CornerFootChoke,
	MudholeStomp,
	CornerHeadbutts
}
public enum AbilityType
{
	None,
	Finisher,
	Submission,
	Defensive = 4, 	//next available is '8'
}


[Serializable]
public partial class AbilityData : DuckableData 
{
	public AbilityAnimTriggerCTG triggerCTG;
	public AbilityAnimTriggerGTC triggerGTC;

	public AbilityType abilityType;
	
	//changed to moveName because DowngradeAbilities() was curently using Name
	public string moveName;
	public string moveLongDescription;
	public string matchupHeader = Localizer.Get("ability_matchup_header");
	public string countersDescription;
	public string counteredByDescription;
	public string movePointDescription;
	public string opponentHitPointDescription;
	public string abilityUserHitPointDescription;

	public string forfeit;

	public string soundEffectName;
	public string finisherSoundEffectName;
	public string victorySoundEffectName;
	public string defeatSoundEffectName;

	public WinAnim winAnimation;
	public LossAnim lossAnimation;

	public int tutorialAbilityUserMovePointCost, tutorialOpponentMovePointCost;
	public int level1AbilityUserMovepointCost, level1OpponentMovepointCost, level1HealthDamage, level1HealthRestore;
	public int level2AbilityUserMovepointCost, level2OpponentMovepointCost, level2HealthDamage, level2HealthRestore;
	public int level3AbilityUserMovepointCost, level3OpponentMovepointCost, level3HealthDamage, level3HealthRestore;

	public static int Count	
	{ 
		get 
		{ 
			return GameData.Instance.allMoves.Length; 
		} 
	}

	#region Load XML Data

	new public static AbilityData FromXml(XmlReader reader)
	{
		AbilityData data = new AbilityData();
		data.id = reader["id"];
		data.Name = reader["fc_name"];
		data.moveName = reader["name"];
		reader.TryGetString("longdescription", out data.moveLongDescription);
		reader.TryGetString ("force_out_description", out data.forfeit);
		reader.TryGetString("matchupHeader", out data.matchupHeader);
		reader.TryGetString("countersDescription", out data.countersDescription);
		reader.TryGetString("counteredByDescription", out data.counteredByDescription);
		data.movePointDescription = reader["movepoints"];
		reader.TryGetString ("ability_user_hit_point_description", out data.abilityUserHitPointDescription);
		reader.TryGetString ("opponent_hit_point_description", out data.opponentHitPointDescription);

		data.AssetBundleName = reader["asset_bundle_name"] + Localizer.GetStringPathSuffix();
		data.AssetName = reader.TryGetString("asset_name");
		data.description = reader["type"];
		data.notes = reader["difficulty_notes"];
		data.triggerCTG = reader.FromAttribute("trigger_CTG", AbilityAnimTriggerCTG.OldSchool);
		data.triggerGTC = reader.FromAttribute("trigger_GTC", AbilityAnimTriggerGTC.One23Kick);
		data.abilityType = reader.FromAttribute("type", AbilityType.None);

		data.soundEffectName = reader.TryGetString("sound_effect", data.soundEffectName);
		data.finisherSoundEffectName = reader.TryGetString("finisher_sound_effect", data.finisherSoundEffectName);
		data.victorySoundEffectName = reader.TryGetString("victory_sound_effect", data.victorySoundEffectName);
		data.defeatSoundEffectName = reader.TryGetString("defeat_sound_effect", data.defeatSoundEffectName);

		reader.TryGetEnum("win_animation", out data.winAnimation);
		reader.TryGetEnum("loss_animation", out data.lossAnimation);

		reader.TryGetInt("tutorial_ability_user_movepoint_cost", out data.tutorialAbilityUserMovePointCost);
		reader.TryGetInt("tutorial_opponent_movepoint_cost", out data.tutorialOpponentMovePointCost);

		reader.TryGetInt("level_1_ability_user_movepoint_cost", out data.level1AbilityUserMovepointCost);
		reader.TryGetInt("level_1_opponent_movepoint_cost", out data.level1OpponentMovepointCost);
		reader.TryGetInt("level_1_opponent_health_damage", out data.level1HealthDamage);
		reader.TryGetInt("level_1_ability_user_health_restoration", out data.level1HealthRestore);

		reader.TryGetInt("level_2_ability_user_movepoint_cost", out data.level2AbilityUserMovepointCost);
		reader.TryGetInt("level_2_opponent_movepoint_cost", out data.level2OpponentMovepointCost);
		reader.TryGetInt("level_2_opponent_health_damage", out data.level2HealthDamage);
		reader.TryGetInt("level_2_ability_user_health_restoration", out data.level2HealthRestore);

		reader.TryGetInt("level_3_ability_user_movepoint_cost", out data.level3AbilityUserMovepointCost);
		reader.TryGetInt("level_3_opponent_movepoint_cost", out data.level3OpponentMovepointCost);
		reader.TryGetInt("level_3_opponent_health_damage", out data.level3HealthDamage);
		reader.TryGetInt("level_3_ability_user_health_restoration", out data.level3HealthRestore);

#if DEBUG_ABILITY
		data.EmitKeyValueLogs(data.GetType().ToString());
#endif
		
		return data;
	}

	#endregion
}
