using System.Collections.Generic;

/// <summary>
/// One row of the buff description table: the localization keys of a buff's text as the player's
/// wrestler has it (desc) and as the computer's wrestler has it (descAI). "RPS_Dmg_Perc" is the
/// type advantage's damage buff; a "&lt;value&gt;" in the text stands for the buff's amount.
/// </summary>
public class TrainerBuffDescData : ILoadableData
{
	public string ID { get; private set; }

	public string desc { get; private set; }

	public string descAI { get; private set; }

	/// <summary>
	/// Reads ID, Desc and DescAI (Desc when DescAI is empty).
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		desc = TFUtils.LoadString(dict, "Desc", string.Empty);
		descAI = TFUtils.LoadString(dict, "DescAI", desc);
		if (string.IsNullOrEmpty(descAI))
		{
			descAI = desc;
		}
	}
}
