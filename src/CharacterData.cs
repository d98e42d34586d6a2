#define DEBUG_CHARACTER

using UnityEngine;
using System;

public enum FacialAnimTrigger
{
	Idle,
	Blink,
	LayingDown,
	
	Attacker,
	Angry_Loop,
	Surprised,
	Pain1,
	Pain2,
	Arrogant,
	Scream,
	Struggle_Loop,
	
	Washface_Loop,
	Victory01,
	Victory02,
	Victory03,
	Victory04,
	Victory05,
	VictoryDark01,
}

public enum BodyGroup
{
	Small,
	Medium,
	Large
}

[Serializable]
public partial class CharacterData : DuckableData
{
	public WrestlerData wrestlerData;

	public BodyGroup bodyGroup;
	
	public CharacterData() : base(){}
	
	public PlayerState CreatePlayerState()
	{
		setWinAnimationTrigger(RandomWinAnimationTrigger().ToString());
		return new PlayerState( this );
	}
	
	#region 'V1.5.0' FUNCTIONAL_CHARACTER: new randomizer 
	protected WinAnimationTrigger RandomWinAnimationTrigger()
	{
		if( Utility.RollDice(50) )
		{
			int index = Utility.NextRandom(winAnimationTriggers.Count);
			 
			WinAnimationTrigger trigger; 
			if( winAnimationTriggers.At(index).TryEnum(out trigger) )	//'$winAnimationTriggers' is from local variables separated by '_' and loaded from XML
			{
				return trigger;
			}
		}
		
		return WinAnimationTrigger.VictoryPose_1;
	}
	#endregion
	
	
	
	#region Load XML Data
//DO NOT use dataInfo because it is not designed for heirarchy
	new public static CharacterData FromXml( XmlReader reader )
	{
		CharacterData data = new CharacterData() ;
		data.wrestlerData = WrestlerData.FromXml( reader );
		data.AssetBundleName = reader["asset_bundle_name"];
		data.bodyGroup = reader.FromAttribute( "body_group", BodyGroup.Small );
		data.UseDef = reader["sd_portrait"] == "Yes";
		
		#if DEBUG_CHARACTER
		data.EmitKeyValueLogs( data.GetType().ToString() );
		#endif
		
		return data;
	}
	#endregion
}
