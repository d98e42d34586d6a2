using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The sidebar link table (Blueprints/db_SidebarLink.json). Besides the link columns, each row
/// names the screens it shows on in Location: SidebarLinkLocation names joined by ',' (e.g.
/// "Home,Map"); an empty Location means every screen.
/// </summary>
public class SidebarLinkDataManager : DataManager<SidebarLinkData>
{
	private static SidebarLinkDataManager _instance;

	private Dictionary<SidebarLinkData, SidebarLinkLocation> m_Locations = new Dictionary<SidebarLinkData, SidebarLinkLocation>();

	public SidebarLinkDataManager(string path)
	{
		FilePath = path;
	}

	public static SidebarLinkDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new SidebarLinkDataManager(Path.Combine("Blueprints", "db_SidebarLink.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// The links shown now on the location, in table order: those of the type (any type for All)
	/// inside their time window, leaving out an offer link whose offer the server did not send.
	/// </summary>
	public List<SidebarLinkData> GetActiveLinks(SidebarLinkLocation location, SidebarLinkType type)
	{
		List<SidebarLinkData> links = new List<SidebarLinkData>();
		foreach (SidebarLinkData data in DatabaseArray)
		{
			SidebarLinkLocation where;
			if (!m_Locations.TryGetValue(data, out where) || (where & location) == 0)
			{
				continue;
			}
			if (type != SidebarLinkType.All && data.Type != type)
			{
				continue;
			}
			if (data.GetActiveEnd() == null)
			{
				continue;
			}
			if (data.Type == SidebarLinkType.Offer && data.HasOfferId() && data.GetOffer() == null)
			{
				continue;
			}
			links.Add(data);
		}
		return links;
	}

	public override void Unload()
	{
		base.Unload();
		m_Locations.Clear();
	}

	/// <summary>
	/// Builds the rows, then reads each row's Location. An unknown location name throws.
	/// </summary>
	protected override void ParseRows(List<object> jlist)
	{
		base.ParseRows(jlist);
		m_Locations.Clear();

		// The base builds one row per row object, in file order.
		int index = 0;
		foreach (object row in jlist)
		{
			Dictionary<string, object> dict = row as Dictionary<string, object>;
			if (dict == null)
			{
				continue;
			}
			m_Locations[DatabaseArray[index]] = ParseLocation(TFUtils.LoadString(dict, "Location", string.Empty));
			index++;
		}
	}

	private static SidebarLinkLocation ParseLocation(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return SidebarLinkLocation.All;
		}

		SidebarLinkLocation location = 0;
		foreach (string name in text.Split(','))
		{
			string trimmed = name.Trim();
			if (trimmed.Length > 0)
			{
				location |= (SidebarLinkLocation)Enum.Parse(typeof(SidebarLinkLocation), trimmed);
			}
		}
		return location;
	}
}
