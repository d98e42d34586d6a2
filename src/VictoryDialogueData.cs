using UnityEngine;

public partial class VictoryDialogueData : DuckableData
{
	static protected VictoryDialogueData[] _allDatas = new VictoryDialogueData[0];
	static new public VictoryDialogueData[] allDatas{ get{ return _allDatas;} set{ _allDatas = value; } }
	

	public string textEN;
	public string textJP;
	public string textIT;
	public string textSP;
	public string textFR;
	
	public string characterID;
	
	#region Load XML Data
	
	new public static VictoryDialogueData FromXml(XmlReader reader)
	{
		VictoryDialogueData data = new VictoryDialogueData() ;
		data.id = reader["id"];
		data.Name = reader["fc_name"];
		
		data.textEN = reader["text_EN"];
		data.textJP = reader["text_JA"];
		data.textIT = reader["text_IT"];
		data.textSP = reader["text_ES"];
		data.textFR = reader["text_FR"];
		
		data.characterID = reader["character_id"];
		
		#if DEBUG
		data.EmitKeyValueLogs( data.GetType().ToString() );
		#endif
		
		return data;
	}
	#endregion
}
