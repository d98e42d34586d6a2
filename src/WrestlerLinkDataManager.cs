/*
 * Builds an index of links between pairs of ids, SS1 and SS2, as WrestlerLinksData rows are
 * populated. From Populate, each row registers itself with WrestlerLinksDataManager.Instance,
 * which files the link under both ids in mLinkData, one map per SSLinkCategory. For Era links it
 * also lists the SS1 id in mEraLinkGroup. Lookups then return, per category, the partner ids with
 * their link ids, or for Era every listed member of the same era, and can turn link ids into
 * EraAndStableData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class WrestlerLinkGroup
    {
	public Dictionary<string, string> Link = new Dictionary<string, string>(); //  existing wrestler id, link id of that wrestler
}
public class WrestlerLink
{	
	public string EraType; //stores the era id if any wrestler in any era
	public WrestlerLinkGroup[] Links; // index is category
	public WrestlerLink()
	{
// Six groups, one per SSLinkCategory value, are created up front so SetLink can index by category
// without null checks.
Links = new WrestlerLinkGroup[6];
			for (int i = 0; i < 6; i++)
			{
			Links[i] = new WrestlerLinkGroup();
			}
	}
	/// <summary>
	/// Index 0 files the row under SS1's entry, keyed by partner SS2; index 1 does the reverse.
	/// E.g. a row with SS1 "A", SS2 "B" and link "Era_1" gives A's Era map {B: Era_1} and B's Era
	/// map {A: Era_1}, and sets EraType Era_1 on both. A repeated pair overwrites the link id.
	/// </summary>
	public void SetLink(WrestlerLinksData _data, int _ss_index)
	{
		switch (_ss_index)
		{
			case 0:
				Links [(int)_data.Category].Link [_data.SS2] = _data.LinkID; // stores the existing link
			break;
			case 1:
				Links [(int)_data.Category].Link [_data.SS1] = _data.LinkID;
			break;
		}
		if(_data.Category == SSLinkCategory.Era)
		 EraType = _data.LinkID;
	}
}
public class WrestlerLinksData : ILoadableData
{
	private string					_ID;
	public  string					ID							{ get { return _ID; } }
	private string					_SS1;
	public  string					SS1							{ get { return _SS1; } }
	private string					_SS2;
	public  string					SS2							{ get { return _SS2; } }
	private string					_LinkID;
	public  string					LinkID						{ get { return _LinkID; } }
	private SSLinkCategory			_Category;
	public  SSLinkCategory			Category						{ get { return _Category; } }
	public virtual void Populate(Dictionary<string, object> dict)
	{
		_ID							= TFUtils.LoadString(dict, "ID", string.Empty);
		_SS1						= TFUtils.LoadString(dict, "SS1", string.Empty);
		_SS2						= TFUtils.LoadString(dict, "SS2", string.Empty);
		_LinkID						= TFUtils.LoadString(dict, "Link", string.Empty);
		// The category is the text before the first '_' of the link id; Enum.Parse throws if it is
		// not an SSLinkCategory name, and an empty link id is not parsed.
		string[] splittedData		= _LinkID.Split('_');
		string linkCategory			= splittedData [0];
		if (!string.IsNullOrEmpty (linkCategory))
			_Category				= (SSLinkCategory)Enum.Parse(typeof(SSLinkCategory), linkCategory);
		// Registration happens inside Populate, so the link index grows as each row loads.
		WrestlerLinksDataManager.Instance.SetWrestlerLinkData (this); 
	}
}
public class WrestlerLinksDataManager : DataManager<WrestlerLinksData>
	{
		public Dictionary<string, WrestlerLink> mLinkData = new Dictionary<string, WrestlerLink>();
		public Dictionary<string, List<string>> mEraLinkGroup = new Dictionary<string, List<string>>(); //stores all unlocked wrestlers in case of eras
		public WrestlerLinksDataManager(string path)
		{
			FilePath = path;
		}
		private static WrestlerLinksDataManager _instance;
		public static WrestlerLinksDataManager Instance
		{
			get
			{
				if (_instance == null)
				{
					string bluePrintPath = Path.Combine("Blueprints", "db_WrestlerLinks.json");
					_instance = new WrestlerLinksDataManager(bluePrintPath);
				}
				return _instance;
			}
		}
	public void SetWrestlerLinkData(WrestlerLinksData _data)
	{
		if (string.IsNullOrEmpty (_data.LinkID))
			return;
		// add link data for SS1 ...SS1 is the new ss , SS2 is the ss which is already unlocked
		WrestlerLink _link = null;
		if (!string.IsNullOrEmpty (_data.SS1)) {
			if (!mLinkData.ContainsKey (_data.SS1))
				mLinkData [_data.SS1] = new WrestlerLink ();
			_link = mLinkData [_data.SS1];
			if (_link != null) {
				_link.SetLink(_data,0);
			}
		}
		// add link data for SS2 ...SS2 is the new ss , SS1 is the ss which is already unlocked
		if (!string.IsNullOrEmpty (_data.SS2)) {
			if (!mLinkData.ContainsKey (_data.SS2))
				mLinkData [_data.SS2] = new WrestlerLink ();
			_link = mLinkData [_data.SS2];
			if (_link != null) {
				_link.SetLink (_data, 1);
			}
		}
		// separately adding era data for being more searchable
		if (_data.Category == SSLinkCategory.Era) {
			if( !mEraLinkGroup.ContainsKey(_data.LinkID) )
				mEraLinkGroup[_data.LinkID] = new List<string>();
			// Only SS1 is added, and a row loaded twice adds it twice.
			mEraLinkGroup[_data.LinkID].Add(_data.SS1);
		}
	}
	/// <summary>
	/// For non-Era categories this returns the stored dictionary itself, so changes made by the
	/// caller alter the index; an unknown id gives null.
	/// </summary>
	public Dictionary<string, string> GetSSListForCategory(string _ssgid, SSLinkCategory _cat)
	{
		if(!mLinkData.ContainsKey(_ssgid))
			return null;
		if(_cat == SSLinkCategory.Era)
		{
			Dictionary<string, string> _links = null;
			WrestlerLink _link = mLinkData[_ssgid];
			// When no Era row set EraType, it comes from the stables of GetMostRarePoster's
			// recruit whose LinkCategory is "Era". The last such stable's ID wins and is cached in
			// EraType.
			if (_link.EraType== null)
			{
				PosterData _poster = PosterDataManager.Instance.GetMostRarePoster(_ssgid);
				if (_poster.WrestlerToRecruit != null && _poster.WrestlerToRecruit.Stables != null) {
					for (int i = 0; i < _poster.WrestlerToRecruit.Stables.Length; i++) {
						if ( _poster.WrestlerToRecruit.Stables [i] != null &&	_poster.WrestlerToRecruit.Stables[i].LinkCategory == "Era" ) {
							_link.EraType = _poster.WrestlerToRecruit.Stables[i].ID;
						}
					}
				}
			}
			// The result maps every SS1 listed for that era, possibly including _ssgid itself, to
			// the era id; it is null when no era is found.
			if(_link.EraType!=null && mEraLinkGroup.ContainsKey(_link.EraType))
			{
				_links = new Dictionary<string, string>();
				foreach(string s in mEraLinkGroup[_link.EraType])
					_links[s] = _link.EraType;
			}
				return _links;
		}
		else
		return mLinkData[_ssgid].Links[(int)_cat].Link;
	}
	/// <summary>
	/// Checks link ids across all six categories, so the Era case can trigger the poster lookup
	/// above.
	/// </summary>
	public bool IsSSHasLink(string _ssgid, string _link_id)
	{
		for(int i=0;i<6;i++)
		{
			Dictionary<string, string> results = GetSSListForCategory(_ssgid, (SSLinkCategory)i);
			if(results!=null && results.Count>0 && results.ContainsValue(_link_id))
				return true;
		}
		return false;
	}
	/// <summary>
	/// Resolves every link id of every category into EraAndStableData, dropping nulls and repeats.
	/// Era entries come only from stored Era rows, not the poster fallback. An unknown id gives
	/// null and an id with no links an empty array.
	/// </summary>
	public EraAndStableData[] GetSSLinkList(string _ssgid)
	{
		if(!mLinkData.ContainsKey(_ssgid))
			return null;
        List<EraAndStableData> _results = new List<EraAndStableData>();
		WrestlerLink _link = mLinkData[_ssgid];
		
		    for (int i = 0; i < _link.Links.Length; i++) {
		      if(_link.Links[i] == null) continue;
				var slink = _link.Links[i].Link;
			    foreach (var pair in slink) {
			      EraAndStableData _data = null;
				_data = EraAndStableDataManager.Instance.GetData(pair.Value, true);
			        if ( _data != null && !_results.Contains(_data))
			          _results.Add(_data);
			    }
		    }

		return _results.ToArray();
	}
}
