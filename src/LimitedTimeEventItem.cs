using System;
using System.Collections.Generic;

/// <summary>
/// A limited-time event the inbox lists: an event carousel entry (with its tile prefab, inbox
/// art and the link it opens) or a running PvP tournament. It gives the tile's name,
/// description, countdown and sort priority, and jumps to the event when the tile is tapped.
/// </summary>
public class LimitedTimeEventItem
{
	/// <summary>
	/// An event carousel entry as the server describes it.
	/// </summary>
	public class Carousel
	{
		public string ID = string.Empty;

		/// <summary>
		/// Localization keys of the event's name and description.
		/// </summary>
		public string Name = string.Empty;
		public string Description = string.Empty;

		/// <summary>
		/// The name of the inbox tile prefab that shows the event.
		/// </summary>
		public string MiniPrefab = string.Empty;

		/// <summary>
		/// Art paths for the inbox tile (the first is shown).
		/// </summary>
		public string[] TexturesForInbox = new string[0];

		/// <summary>
		/// The deep link (a URL in the game's scheme) the tile opens; empty for none.
		/// </summary>
		public string Link = string.Empty;

		public int Priority;

		/// <summary>
		/// When the event ends (server time, UTC); DateTime.MinValue for no end.
		/// </summary>
		public DateTime EndTime = DateTime.MinValue;

		/// <summary>
		/// Reads "id", "name", "description", "mini_prefab", "inbox_textures" (a list of paths),
		/// "link", "priority" and "end_time" (seconds since 1970, 0 for none).
		/// </summary>
		public Carousel(Dictionary<string, object> dict)
		{
			if (dict == null)
			{
				return;
			}
			ID = TFUtils.LoadString(dict, "id", string.Empty);
			Name = TFUtils.LoadString(dict, "name", string.Empty);
			Description = TFUtils.LoadString(dict, "description", string.Empty);
			MiniPrefab = TFUtils.LoadString(dict, "mini_prefab", string.Empty);
			Link = TFUtils.LoadString(dict, "link", string.Empty);
			Priority = TFUtils.LoadInt(dict, "priority", 0);
			long end = TFUtils.LoadLong(dict, "end_time", 0L);
			EndTime = end > 0 ? TFUtils.ServerTimestamp(end * 1000L) : DateTime.MinValue;
			List<string> textures = TFUtils.LoadList<string>(dict, "inbox_textures");
			if (textures != null)
			{
				TexturesForInbox = textures.ToArray();
			}
		}
	}

	/// <summary>
	/// The carousel entry; null for a tournament.
	/// </summary>
	public Carousel EventCarousel { get; private set; }

	/// <summary>
	/// The tournament; null for a carousel event.
	/// </summary>
	public PVPTournamentEntry PvPTournament { get; private set; }

	public LimitedTimeEventItem(Carousel carousel)
	{
		EventCarousel = carousel;
	}

	public LimitedTimeEventItem(PVPTournamentEntry tournament)
	{
		PvPTournament = tournament;
	}

	/// <summary>
	/// The sort priority: the carousel's own; a tournament's is 0.
	/// </summary>
	public int GetPriority()
	{
		return EventCarousel != null ? EventCarousel.Priority : 0;
	}

	/// <summary>
	/// Localization key (or text) of the event's name.
	/// </summary>
	public string GetName()
	{
		if (EventCarousel != null)
		{
			return EventCarousel.Name;
		}
		if (PvPTournament != null && !string.IsNullOrEmpty(PvPTournament.SeasonName))
		{
			return PvPTournament.SeasonName;
		}
		return "!!MODE_PVP_R7";
	}

	/// <summary>
	/// Localization key of the event's description.
	/// </summary>
	public string GetDescription()
	{
		if (EventCarousel != null)
		{
			return EventCarousel.Description;
		}
		return "!!PVP_TOURNAMENT_DESC";
	}

	/// <summary>
	/// The time left until the event ends, as the timers show it; empty when it has no end or
	/// has ended.
	/// </summary>
	public string GetCountDownTime()
	{
		int seconds = 0;
		if (EventCarousel != null)
		{
			if (EventCarousel.EndTime != DateTime.MinValue)
			{
				double left = (EventCarousel.EndTime - TFUtils.ServerTimeUtc).TotalSeconds;
				seconds = left <= 0 ? 0 : (left >= int.MaxValue ? int.MaxValue : (int)left);
			}
		}
		else if (PvPTournament != null)
		{
			seconds = PvPTournament.GetSecondsUntilTournamentEnd();
		}
		return seconds > 0 ? PlayerInfoScript.BuildSeasonDaysString(seconds) : string.Empty;
	}

	/// <summary>
	/// Takes the player to the event: the carousel's link, or the PvP hub for a tournament.
	/// </summary>
	public void JumpToEvent()
	{
		DeepLinkManager deepLinks = Singleton<DeepLinkManager>.Instance;
		if (EventCarousel != null)
		{
			Uri uri;
			if (!string.IsNullOrEmpty(EventCarousel.Link) && Uri.TryCreate(EventCarousel.Link, UriKind.Absolute, out uri))
			{
				deepLinks.HandleOnDeepLinkRequested(uri, true);
			}
		}
		else if (PvPTournament != null)
		{
			deepLinks.JumpToPvPTournament();
			deepLinks.StartDeepLinkJump();
		}
	}
}
