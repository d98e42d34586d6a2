using System.Collections.Generic;

/// <summary>
/// The character row's victory pose choice and portrait flag.
/// </summary>
public partial class CharacterData
{
	/// <summary>
	/// True when the row's sd_portrait cell is "Yes": the character shows its standard-definition
	/// portrait.
	/// </summary>
	public bool UseDef;

	/// <summary>
	/// Names of the victory poses (WinAnimationTrigger members) this character may pick from; empty
	/// leaves every pick at VictoryPose_1.
	/// </summary>
	protected List<string> winAnimationTriggers = new List<string>();

	private string m_WinAnimationTrigger = WinAnimationTrigger.VictoryPose_1.ToString();

	/// <summary>
	/// Sets the victory pose trigger picked for the coming match.
	/// </summary>
	protected void setWinAnimationTrigger(string trigger)
	{
		m_WinAnimationTrigger = trigger;
	}
}
