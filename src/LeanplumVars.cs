using System;
using System.Collections.Generic;

/// <summary>
/// The game's remotely set variables (offers shown to a segment, feature gates). This build has no
/// remote variables: it is ready at once, names no active offers and never changes the gates.
/// </summary>
public class LeanplumVars
{
	/// <summary>
	/// Raised with the gate string and the gate names when the remote gates change.
	/// </summary>
	public event Action<string, IEnumerable<string>> FeatureGatesUpdated;

	public LeanplumVars()
	{
		OfferIDs = new string[0];
	}

	public bool IsReady
	{
		get { return true; }
	}

	/// <summary>
	/// The offers active for this player's segment.
	/// </summary>
	public string[] OfferIDs { get; private set; }

	/// <summary>
	/// Works out the active offers again (after the player's ad counts change); with no remote
	/// variables there are none.
	/// </summary>
	public void UpdateOffers()
	{
		OfferIDs = new string[0];
	}

	/// <summary>
	/// Whether the remote variables let ads show at this placement. With no remote variables no
	/// placement is switched off, so the game's own ad switches decide.
	/// </summary>
	public static bool IsAdvertPlacementActive(WPAdsPlacementType placement)
	{
		return true;
	}

	/// <summary>
	/// The offer variables' names, comma-separated.
	/// </summary>
	public string GetOfferVariablesList()
	{
		return string.Empty;
	}

	/// <summary>
	/// The segment value of one offer variable.
	/// </summary>
	public string GetOfferVariables(string variableName)
	{
		return string.Empty;
	}
}
