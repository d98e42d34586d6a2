#define DEBUG_ASSET_BUNDLE_ENTRY
#define FORCE_ASSET_BUNDLE_DISPOSABLE	//disable this to debug bundle loading.

using UnityEngine;

public enum AssetBundleAssetType
{
	None,
	Character,
	Poster,
	PortraitBig,
	Ability,
}

public enum AssetBundleType
{
	None,
	OnDemandLoose,
	OnDemandBundle,
	STREAMING_ASSETS,
	DEVICE_DIRECTORY,
}

public partial class AssetBundleData : DuckableData 
{
	static protected AssetBundleData[] _allDatas = new AssetBundleData[0];
	static new public AssetBundleData[] allDatas{ get{ return _allDatas;} set{ _allDatas = value; } }

	public AssetBundleType assetBundleType;	// deprecate use disposable
	public AssetBundleAssetType assetType;

	new public static AssetBundleData FromXml( XmlReader reader )
	{
		AssetBundleData data = new AssetBundleData() ;
		data.id = reader["id"];
		data.Name = reader["fc_name"];
		
		data.assetBundleType = reader.FromAttribute( "asset_type", AssetBundleType.None );
		
		data.sortOrder = reader["sort_order"];
		
		#region IMPLEMENTAION_ASSET_BUNDLE_ENTRY
		#if FORCE_ASSET_BUNDLE_DISPOSABLE 
		data.isDisposable = true;	//take it off if want to debug real bundle loading.
		#else
		data.isDisposable = (data.format.ToUpper() == "WWW" );	//local loading = false by default;
		#endif
		
		data.useGZip = (data.format.ToUpper() == "GZ");
		#endregion

		data.assetType = reader.FromAttribute("type", AssetBundleAssetType.None );
		
		#if DEBUG_ASSET_BUNDLE_ENTRY
		data.EmitKeyValueLogs( data.GetType().ToString() );
		#endif
		
		return data;
	}
}
