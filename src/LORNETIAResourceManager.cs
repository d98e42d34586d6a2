/*
 * Loads game assets from asset bundles or from the built-in Resources folder, picks low-resolution
 * variants on low-end devices, and patches each loaded object's audio mixer groups and UI
 * materials before handing it out. The synchronous _LoadResource and LoadResourceAsync first try a
 * bundle found by the path that FixPath builds, then fall back to Resources. LoadResourceCoroutine
 * does the same as a tracked coroutine, can download a missing bundle through DownloadAssetBundle,
 * and reports through a callback. When retry is requested, a download failure raises an Android
 * alert and holds the download loop until the alert's button or cancel event runs the stored retry
 * callback. The on-demand loose texture methods show a loading icon, pack their arguments into a
 * dictionary, and let the generic callbacks put the texture into an Image, RawImage or Material
 * with a fade-in.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.Audio;

public class LORNETIAResourceManager : LORNETIASingleton<LORNETIAResourceManager> {
	
	// Members
	// -------
	public bool useLocalResources;
	/// <summary>
	/// Latching flag read through IsUsingAssetBundles: SetUsingAssetBundles can turn it on but
	/// never back off.
	/// </summary>
	private bool m_UsingAssetBundles = false;
	public bool ForceLoadODBSS;
	/// <summary>
	/// Chooses between a FullRect sprite mesh and Sprite.Create's default mesh type when a loose
	/// texture is turned into a sprite.
	/// </summary>
	public bool createSpriteWithRectFull = true;

	// Constants
	// ---------
	private const string LOCAL_TEXTURE_CACHE_DIRECTORY = "TextureCache";
	private const string ETAG_EXTENSION = ".WhiplashEtag";
	private const int MAX_RETRY_COUNT = 3;
	
	// LoadAsset
    private UnityEngine.Object loadedAsset;
	
	#region Asset Bundle Properties
	/// <summary>
	/// Base URL that DownloadAssetBundle passes to the bundle manager for ordinary bundles, used
	/// when the load is neither OnDemandBundle nor on-demand loose.
	/// </summary>
	public string assetBundleBaseURL { get; set; }
	
	/// <summary>
	/// Base URL that DownloadAssetBundle uses when isODL is true and the bundle type is not
	/// OnDemandBundle.
	/// </summary>
	public string ODLassetBundleBaseURL { get; set; }
	
	/// <summary>
	/// Base URL that DownloadAssetBundle uses for AssetBundleType.OnDemandBundle; it takes priority
	/// over the on-demand loose URL.
	/// </summary>
	public string ODBassetBundleBaseURL { get; set; }
	
	/// <summary>
	/// Prefix that FixPath puts in front of, or in place of, "Assets/Resources/" to form the path
	/// under which a resource is looked up in a bundle.
	/// </summary>
	public string resourcePathPrefix { get; set; }

	#endregion
		
	void Start () {
		if (!LORNETIASingleton<WPAssetBundleDownloader>.HasInstance) {
			StartCoroutine(LORNETIASingleton<WPAssetBundleDownloader>.Instance.GetAssetBundleURLCoroutine());
		}

	}

	/// <summary>
	/// Subscribes to the Android alert events so that a tap on the alert's button or a cancel runs
	/// the queued retry callback.
	/// </summary>
	void OnEnable(){

		EtceteraAndroidManager.alertButtonClickedEvent += AlertButtonClickedEvent;
		EtceteraAndroidManager.alertCancelledEvent += AlertCancelledEvent;
	}
	
	void OnDisable(){
		if( Application.isPlaying ) {
		    EtceteraAndroidManager.alertButtonClickedEvent -= AlertButtonClickedEvent;
		    EtceteraAndroidManager.alertCancelledEvent -= AlertCancelledEvent;
		}
	}
	
	/// <summary>
	/// Once true, the flag stays true: passing false later leaves it unchanged. When
	/// useLocalResources is set, the call is ignored and bundles stay off.
	/// </summary>
	public void SetUsingAssetBundles(bool bUsingAssetBundles)
	{
		if (!useLocalResources)
			m_UsingAssetBundles = m_UsingAssetBundles || bUsingAssetBundles;
	}
	
	public static string GetResourceName(string name)
	{
		return GetResourceName(name, KFFLODManager.IsLowEndDevice());
	}
	
	/// <summary>
	/// Adds "low_" to the file part of a path when lowRes is true, unless the prefix is already
	/// there. Examples: "UI/icon" becomes "UI/low_icon", "icon" becomes "low_icon", and
	/// "UI/low_icon" is returned unchanged. With lowRes false the name is returned as given.
	/// </summary>
	public static string GetResourceName(string name, bool lowRes)
	{
		if (lowRes)
		{
			int index = name.LastIndexOf("/");
			if (index >= 0)
			{
				string dir = name.Substring(0, index);
				string file = name.Substring(index + 1);
				if (file.StartsWith("low_"))
					return name;
				else
					return dir + "/low_" + file;
			}
			else
			{
				if (name.StartsWith("low_"))
					return name;
				else
					return "low_" + name;
			}
		}
		return name;
	}

	void AssetLoadedCallback(UnityEngine.Object asset)
    {
        loadedAsset = asset;
    }

    UnityEngine.Object LoadAsset(UnityEngine.AssetBundle assetBundle, string path, System.Type t = null)
    {
        if (t != null)
            return assetBundle.LoadAsset(path, t);
        else
            return assetBundle.LoadAsset(path);
    }

    /// <summary>
    /// Starts an async load from the bundle, yields until it finishes, and passes the asset to cb.
    /// Nothing is reported when the bundle is null.
    /// </summary>
    IEnumerator LoadAssetCoroutine(UnityEngine.AssetBundle assetBundle, string path, System.Type t=null, System.Action<UnityEngine.Object> cb=null)
    {
        loadedAsset = null;
        if (assetBundle != null)
        {
	        AssetBundleRequest req = null;
	        if (t != null)
	            req = assetBundle.LoadAssetAsync(path, t);
	        else
	            req = assetBundle.LoadAssetAsync(path);
	
	        if (req != null)
	        {        
	            yield return req;
	            
	            if (cb != null) {
				    cb(req.asset);
	            }
	            
	        }
        }
    }

	// Resource loading
	// -------------------
	public UnityEngine.Object LoadResource(string path)
	{
		return _LoadResource(path);
	}
    
	public UnityEngine.Object LoadResource(string path, System.Type t)
	{
		return _LoadResource(path, t);
	}
    
	public UnityEngine.Object LoadResource(string path, System.Type t, AssetBundle assetBundle, System.Action<object> loadAssetBundleCallback = null)
	{
		return _LoadResource(path, t, assetBundle, loadAssetBundleCallback);
	}
    
	public UnityEngine.Object LoadResource(AssetBundle assetBundle, string path)
	{
		return _LoadResource(path, null, assetBundle);
	}
    
	public UnityEngine.Object LoadResource(AssetBundle assetBundle, string path, AssetBundleType bundleType, bool forceHirez = false)
	{
		return _LoadResource(path, null, assetBundle, null, bundleType, forceHirez);
	}
    
    
	/// <summary>
	/// Looks up the bundle by the fixed path. On a low-end device whose low-res lookup finds no
	/// bundle, it repeats the lookup with a forced high-res path. Inside the bundle it tries the
	/// fixed path plus its extension, and on a low-end device also the raw path. It then falls back
	/// to Resources.Load with the "low_" name, and on a low-end device to the plain path. Every
	/// object found goes through FixLoadedResource. The result is null when all attempts fail.
	/// </summary>
	private UnityEngine.Object _LoadResource(string path, System.Type t = null, AssetBundle assetBundle = null, System.Action<object> loadAssetBundleCallback = null, AssetBundleType bundleType = AssetBundleType.None, bool forceHirez = false)
	{
		UnityEngine.Object asset;

		string fixedPath = FixPath(path, forceHirez, bundleType);
		
		// assign assetBundle and/or local resources
		if (!useLocalResources && assetBundle == null)
		{
            // Bundle lookup by path happens only when local resources are off and the caller gave
            // no bundle. A bundle passed in by the caller is always used, even with local
            // resources on.
            assetBundle = LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetAssetBundleForResource(fixedPath);
            if (assetBundle == null && KFFLODManager.IsLowEndDevice())
            {
                fixedPath = FixPath(path, true, AssetBundleType.None);
                assetBundle = LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetAssetBundleForResource(fixedPath);
            }
		}

		if (assetBundle != null)
		{
			if (fixedPath != null)
				fixedPath += LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetResourceExtension(fixedPath);
			asset = LoadAsset(assetBundle, fixedPath, t);
			if (asset == null && KFFLODManager.IsLowEndDevice())
				asset = LoadAsset(assetBundle, path, t);
			
			if (asset != null) {
				// ODL-2155 If the audio mixer is not of an audio asset dont fix it
				FixLoadedResource(asset);
				return asset;
			}
        }
        
        // GetResourceName with one argument adds "low_" only on low-end devices, so on other
        // devices this is a plain Resources lookup by path.
        if (t != null)
		    asset = Resources.Load(GetResourceName(path), t);
        else
            asset = Resources.Load(GetResourceName(path));

		if (asset != null) {
			FixLoadedResource(asset);
			return asset;
		}

        // Second chance for low-end devices: the unprefixed, high-res resource when no "low_"
        // variant exists.
        if (KFFLODManager.IsLowEndDevice())
        {
            if (t != null)
                asset = Resources.Load(path, t);
            else
                asset = Resources.Load(path);
        }

		if (asset != null) {
			FixLoadedResource(asset);
			return asset;
		}
			
		return asset;
	}
	
	// Texture loading
	// ---------------
	public void StartRawImageFadeinSequence(RawImage _image, float _time)
	{
    	StartCoroutine(RawImageFadeinSequence(_image, _time));
	}
	
    /// <summary>
    /// Fades a RawImage from transparent to full opacity over _time seconds and keeps the color's
    /// RGB values. It is driven by Time.deltaTime, so a changed time scale changes the fade speed.
    /// Example: with _time 0.5, a frame at 0.25 s accumulated sets alpha to 0.5.
    /// </summary>
    public IEnumerator RawImageFadeinSequence(RawImage _image, float _time)
	{
		Color baseColor = _image.color;
		Color startColor = new Color(baseColor.r, _image.color.g, _image.color.b, 0);
		
		_image.gameObject.SetActive(true);
		_image.color = startColor;

		float accumChangeTime = 0.0f;
	    // When _time is zero or negative the loop is skipped and the image jumps straight to
	    // opaque below. The loop stops early if the image is destroyed during the fade.
	    while( accumChangeTime < _time )
	    {
			float ratio = accumChangeTime / _time;
			startColor.a = ratio;
			if( _image != null ) {
				_image.color = startColor;
			} else {
		    	break;
			}
			
	    	accumChangeTime += Time.deltaTime;
			
		    yield return null;
	    }
		
		// make sure its 100% opaque
		startColor.a = 1.0f;
		if( _image != null ) {
			_image.color = startColor;
		}
	}
	
	public void StartImageFadeinSequence(Image _image, float _time)
	{
    	StartCoroutine(ImageFadeinSequence(_image, _time));
	}

	/// <summary>
	/// Same fade as RawImageFadeinSequence but for an Image, counting real time between frames so
	/// it runs even when Time.timeScale is zero.
	/// </summary>
	public IEnumerator ImageFadeinSequence(Image _image, float _time)
	{
		Color baseColor = _image.color;
		Color startColor = new Color(baseColor.r, _image.color.g, _image.color.b, 0);
		
		if (_image != null) {
		_image.gameObject.SetActive(true);
		_image.color = startColor;

		float accumChangeTime = 0.0f;
		
		// prevTime is sampled before the first frame. Each pass adds the real seconds since the
		// previous pass and then resets the sample, so the accumulated time follows wall-clock
		// time.
		float prevTime = Time.realtimeSinceStartup;
		while (accumChangeTime < _time)
		{
			float ratio = accumChangeTime / _time;
			startColor.a = ratio;
			if (_image != null)
			{
				_image.color = startColor;
			}
			else {
				break;
			}
			
			// we want this transitions to occur regardless of time scale.
			accumChangeTime += Time.realtimeSinceStartup - prevTime;
			prevTime = Time.realtimeSinceStartup;
			
			yield return null;
		}
		
		// make sure its 100% opaque
		startColor.a = 1;
		if (_image != null) {
			_image.color = startColor;
		}
	}
	}
		
	/// <summary>
	/// Forgets the image's entry in odlInProgress and destroys the loading icon that entry held. An
	/// image with no entry is ignored.
	/// </summary>
	public void RemoveOdlLoadingIcon(UnityEngine.UI.Image _image)
	{
		GameObject loading_gc = null;
		odlInProgress.TryGetValue(_image, out loading_gc);
		
		bool bRemoved = odlInProgress.ContainsKey(_image);
		if (bRemoved)
		{
			odlInProgress.Remove(_image);
		}
		
		if (loading_gc != null)
		{
			Destroy(loading_gc);
		}
		
	}

	/// <summary>
	/// Maps each Image that has an on-demand loose load pending to the loading icon shown on it, so
	/// a later request or the load callback can destroy that icon.
	/// </summary>
	private Dictionary<UnityEngine.UI.Image, GameObject> odlInProgress = new Dictionary<UnityEngine.UI.Image, GameObject>();
	
	/// <summary>
	/// Adds or reuses an AutoDestroyODL component on the image's object and stores the newly
	/// created sprite in it.
	/// </summary>
	private void AttachAutoDestroyODL(GameObject go, Sprite sp)
	{
		AutoDestroyODL autoDestroy = go.GetComponent<AutoDestroyODL>();
		if (autoDestroy == null)
		{
			autoDestroy = go.AddComponent<AutoDestroyODL>();
		}

		autoDestroy.StoreSP(sp);
	}
	
	/// <summary>
	/// Loads a loose texture that ships with the streaming assets into the image.
	/// </summary>
	public int LoadStreamingTextureResourceToImage(string path, Image _image)
	{
		return LoadOnDemandLooseTextureToImage(path, _image);
	}
	
	/// <summary>
	/// Hides the image, puts a loading icon under it, and starts a tracked on-demand loose texture
	/// load. The result is passed to LoadOnDemandLooseTextureToImageGenericCallBack together with a
	/// dictionary of the image, callback, icon and options. The returned id can be given to
	/// StopLoadResourceCoroutine or EnumerateLoadResourceCoroutine.
	/// </summary>
	public int LoadOnDemandLooseTextureToImage(string path, Image _image, Action<object> loadAssetBundleCallback = null, Action<string, Texture, object> loadTextureCallback = null, bool retryOnError = false, bool disableProgressBar = true, object loadTextureCallbackParam = null, bool disableFadeIn = false)
	{
		GameObject loading_gc = null;
		if (_image != null)
		{
			_image.enabled = false;
			loading_gc = UnityExtensions.InstantiateAsChild(_image.gameObject.transform, Singleton<SharedSpritesHolder>.Instance.LoadingIconPrefab);
			// Clears any icon left by an earlier request for the same image before the new one is
			// registered. Without this, Dictionary.Add would throw on the duplicate key.
			RemoveOdlLoadingIcon(_image);
			odlInProgress.Add(_image, loading_gc);
		}
		Dictionary<string, object> tempDict = new Dictionary<string, object>();
		tempDict["image"] = _image;
		tempDict["callback"] = loadTextureCallback;
		tempDict["callbackParam"] = loadTextureCallbackParam;
		tempDict["loading_gc"] = loading_gc;
		tempDict["texture_name"] = path;
		tempDict["disableProgressBar"] = disableProgressBar;
		tempDict["url"] = WPAssetBundleDownloader.GetOnDemandLooseAssetBundleName(path);
		tempDict["disableFadeIn"] = disableFadeIn;
		// The bundle name is derived from the texture path. The load is cached, and the bundle is
		// unloaded after a successful load that downloaded it.
		return StartLoadResourceCoroutine(path, typeof(Texture), WPAssetBundleDownloader.GetOnDemandLooseAssetBundleName(path), LoadOnDemandLooseTextureToImageGenericCallBack, tempDict, retryOnError, AssetBundleType.OnDemandLoose, true, true);
	}
    
	/// <summary>
	/// Same flow for a RawImage or a Material. Only an object whose exact type is RawImage is
	/// hidden and gets a loading icon, and nothing is recorded in odlInProgress. A Material is
	/// passed through the dictionary and receives the texture in the callback.
	/// </summary>
	public int LoadOnDemandLooseTextureResourceToRawImage(string path, object _rawimg, Action<object> loadAssetBundleCallback = null, Action<string, Texture, object> loadTextureCallback = null, bool retryOnError = false, bool disableProgressBar = true, object loadTextureCallbackParam = null, bool disableFadeIn = false)
	{
		GameObject loading_gc = null;
		RawImage _image;
		if (_rawimg != null && _rawimg.GetType() == typeof(RawImage))
		{
			_image = _rawimg as RawImage;
			_image.enabled = false;
			loading_gc = UnityExtensions.InstantiateAsChild(_image.gameObject.transform, Singleton<SharedSpritesHolder>.Instance.LoadingIconPrefab);
		}
		
		Dictionary<string, object> tempDict = new Dictionary<string, object>();
		tempDict["image"]			= _rawimg; // can be a RawImage or a Material
		tempDict["callback"] 		= loadTextureCallback;
		tempDict["callbackParam"] 	= loadTextureCallbackParam;
		tempDict["loading_gc"]		= loading_gc;
		tempDict["texture_name"] 	= path;
		tempDict["disableProgressBar"] = disableProgressBar;
		tempDict["url"] = WPAssetBundleDownloader.GetOnDemandLooseAssetBundleName(path);
		tempDict["disableFadeIn"] = disableFadeIn;
		
		return StartLoadResourceCoroutine(path, typeof(Texture), WPAssetBundleDownloader.GetOnDemandLooseAssetBundleName(path), LoadOnDemandLooseTextureToRawImageGenericCallBack, tempDict, retryOnError, AssetBundleType.OnDemandLoose, true, true);
	}
	
	/// <summary>
	/// Unpacks the dictionary built by LoadOnDemandLooseTextureToImage and destroys the loading
	/// icon. When a Texture2D arrived, it wraps the texture in a sprite, names the sprite after the
	/// texture path, shows it and fades it in unless disabled. The caller's callback runs in every
	/// case, with a null texture when the load failed.
	/// </summary>
	public void LoadOnDemandLooseTextureToImageGenericCallBack( object loadedResource, object _params )
	{
		Dictionary<string, object> convertedParams = (Dictionary<string, object>)_params;
		
		Texture loadedTexture = loadedResource as Texture;

		string textureName = null;
		if( convertedParams.ContainsKey("texture_name") ) {
			textureName = convertedParams["texture_name"] as string;
		}
		
		string textureURL = null;
		if( convertedParams.ContainsKey("url") ) {
			textureURL = convertedParams["url"] as string;
		}
        	        
		Image _image = null;
		if( convertedParams.ContainsKey("image") ) {
			_image = convertedParams["image"] as Image;
		}

		GameObject loading_gc = null;
		if( convertedParams.ContainsKey("loading_gc") ) {
			loading_gc = convertedParams["loading_gc"] as GameObject;
		}
		
		Action<string, Texture, object> callback = null;
		if( convertedParams.ContainsKey("callback") ) {
			callback = (Action<string, Texture, object>)convertedParams["callback"];
		}
		
		object callbackParam = null;
		convertedParams.TryGetValue("callbackParam", out callbackParam);

        // Disable loading icon.
        if (loading_gc != null)
        {
            Destroy(loading_gc);
        }
		
		if (_image != null)
			RemoveOdlLoadingIcon(_image);

		if (loadedTexture != null)
		{
			if (_image != null)
			{
				Texture2D convertedTexture = loadedTexture as Texture2D;
				if( convertedTexture != null )
				{
					_image.enabled = true;
					_image.gameObject.SetActive(true);
					
					Sprite assetSprite = null;
					if (createSpriteWithRectFull)
					{
						// Pivot is the center, 100 pixels per unit, covering the whole texture.
						assetSprite = Sprite.Create(convertedTexture, new Rect(0.0f, 0.0f, convertedTexture.width, convertedTexture.height), new Vector2(.5f, .5f), 100.0f, 0, SpriteMeshType.FullRect);
					}
					else
					{
						assetSprite = Sprite.Create(convertedTexture, new Rect(0.0f, 0.0f, convertedTexture.width, convertedTexture.height), new Vector2(.5f, .5f));
					}

					_image.sprite = assetSprite;
					_image.sprite.name = !string.IsNullOrEmpty(textureName) ? textureName : string.Empty;

					// On for small icons e.g. shop, off for big icons e.g. planet
					bool disableFadeIn = convertedParams.ContainsKey("disableFadeIn") && (bool)convertedParams["disableFadeIn"];
					if (!disableFadeIn)
						StartCoroutine(ImageFadeinSequence(_image, 0.5f));
					
					// The sprite is handed to AutoDestroyODL on the same object as the image that
					// shows it.
					AttachAutoDestroyODL(_image.gameObject, assetSprite);
				}
			}		
		}

		// On low frame rates the image gets the fast UI material when its current material
		// qualifies; see ApplyFastUIShaderToSingle.
		if (_image != null && KFFLODManager.IsLowFPS())
			ApplyFastUIShaderToSingle(_image);

		if( callback != null ) {
			callback( textureName, loadedTexture, callbackParam );
		}
	}
	
	/// <summary>
	/// Counterpart of the Image callback for LoadOnDemandLooseTextureResourceToRawImage. The
	/// "image" entry is read as either a RawImage or a Material. A RawImage gets the texture and
	/// the fade-in. A Material only has its main texture replaced.
	/// </summary>
	public void LoadOnDemandLooseTextureToRawImageGenericCallBack( object loadedResource, object _params )
	{
		Dictionary<string, object> convertedParams = (Dictionary<string, object>)_params;
		
		Texture loadedTexture = loadedResource as Texture;

		string textureName = null;
		if( convertedParams.ContainsKey("texture_name") ) {
			textureName = convertedParams["texture_name"] as string;
		}
		
		string textureURL = null;
		if( convertedParams.ContainsKey("url") ) {
			textureURL = convertedParams["url"] as string;
		}
        	        
		RawImage _image = null;
		Material _material = null;
		if( convertedParams.ContainsKey("image") ) {
			_image = convertedParams["image"] as RawImage;
			_material = convertedParams["image"] as Material;
		}

		GameObject loading_gc = null;
		if( convertedParams.ContainsKey("loading_gc") ) {
			loading_gc = convertedParams["loading_gc"] as GameObject;
		}
		
		Action<string, Texture, object> callback = null;
		if( convertedParams.ContainsKey("callback") ) {
			callback = (Action<string, Texture, object>)convertedParams["callback"];
		}
		
		object callbackParam = null;
		convertedParams.TryGetValue("callbackParam", out callbackParam);

        // Disable loading icon.
        if (loading_gc != null)
        {
            Destroy(loading_gc);
        }

		if (loadedTexture != null)
		{
			if (_image != null)
			{
				_image.enabled = true;
				
				_image.texture = loadedTexture;

				bool disableFadeIn = convertedParams.ContainsKey("disableFadeIn") && (bool)convertedParams["disableFadeIn"];
				if (!disableFadeIn)
					StartCoroutine(RawImageFadeinSequence(_image, 0.5f));
			} else
			if (_material != null)
			{
				_material.mainTexture = loadedTexture;
			}
			
		}


		if (_image != null && KFFLODManager.IsLowFPS())
			ApplyFastUIShaderToSingle(_image);

		if( callback != null ) {
			callback( textureName, loadedTexture, callbackParam );
		}
	}

	// AssetBundle loading
	// -------------------
	public AsyncOperation LoadResourceAsync(string path, AssetBundle assetBundle = null, System.Type t = null, AssetBundleType assetBundleType = AssetBundleType.None)
	{
		AsyncOperation asset = null;

		string fixedPath = FixPath(path, false, assetBundleType);
		
		// assign assetBundle and/or local resources
		if (!useLocalResources && IsUsingAssetBundles() && assetBundle == null)
		{
			assetBundle = LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetAssetBundleForResource(fixedPath);
		}

		if (assetBundle != null)
		{
			if (fixedPath != null)
				fixedPath += LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetResourceExtension(fixedPath);
	
			if (t != null)
				asset = assetBundle.LoadAssetAsync(fixedPath, t);
			else
				asset = assetBundle.LoadAssetAsync(fixedPath);
			
			if (asset == null && KFFLODManager.IsLowEndDevice())
			{
				if (t != null)
					asset = assetBundle.LoadAssetAsync(path, t); // if low res asset not available use hi res asset
				else
					asset = assetBundle.LoadAssetAsync(path); // if low res asset not available use hi res asset
			}
	
			if (asset != null)
				return asset;
		}
		
        asset = Resources.LoadAsync(GetResourceName(path));
        
        // Resources fallback; on low-end devices GetResourceName asks for the "low_" variant.
        if (t != null)
		    asset = Resources.LoadAsync(GetResourceName(path), t);
        else
            asset = Resources.LoadAsync(GetResourceName(path));

		if (asset == null && KFFLODManager.IsLowEndDevice())
		{
            if (t != null)
                asset = Resources.LoadAsync(path, t); // if low res asset not available use hi res asset
            else
                asset = Resources.LoadAsync(path); // if low res asset not available use hi res asset
		}
			
		return asset;
	}

	/// <summary>
	/// Mutable holder that the bundle manager's callback fills, so DownloadAssetBundle can read the
	/// outcome after yielding on the manager's coroutine.
	/// </summary>
	private class LoadAssetBundleCallbackParam
    {
        public bool success;
        public string errMsg;
        public AssetBundle assetBundle;
    }

    /// <summary>
    /// Copies the bundle manager's result into the holder passed as param; any other param type is
    /// ignored.
    /// </summary>
    private void LoadAssetBundleCallback(bool success, string errMsg, AssetBundle assetBundle, object param)
    {
        LoadAssetBundleCallbackParam cbParam = param as LoadAssetBundleCallbackParam;
        if (cbParam != null)
        {
            cbParam.success = success;
            cbParam.errMsg = errMsg;
            cbParam.assetBundle = assetBundle;
        }
    }
    
    /// <summary>
    /// One set of retry flags for the whole manager. DownloadAssetBundle clears retryDone before
    /// showing the error alert and polls it until a callback sets it.
    /// </summary>
    private bool retryDone = false;
    private bool retryCancelled = false;
    private bool showWaitIndicator = false;
    /// <summary>
    /// Marks the wait over without cancelling, so DownloadAssetBundle loops and tries the download
    /// again. It also restores the wait indicator that was hidden for the alert.
    /// </summary>
    private void ErrorRetryCallback()
    {
        retryDone = true;
        retryCancelled = false;

		// This is to prevent loading screen overlapping with error massage ODL-4666
		if( showWaitIndicator ){
			showWaitIndicator = false;
			Singleton<ICWaitIndicator>.Instance.Show();
		}
    }
    
    /// <summary>
    /// Ends the wait and marks it cancelled, so DownloadAssetBundle leaves its loop without
    /// reporting a bundle.
    /// </summary>
    private void ErrorCancelCallback()
    {
        retryDone = true;
        retryCancelled = true;

		if( showWaitIndicator ){
			showWaitIndicator = false;
			Singleton<ICWaitIndicator>.Instance.Show();
		}
    }
	
	/// <summary>
	/// Last id handed out. LoadResourceCoroutine increments it on its first step, which runs inside
	/// StartCoroutine, so StartLoadResourceCoroutine can return it right after.
	/// </summary>
	private int lastLoadId;
	/// <summary>
	/// Per-load record: the running coroutine and whether it has passed the wait for the memory and
	/// bundle managers.
	/// </summary>
	private class TrackedLoadResourceCoroutine
    {
		public Coroutine coroutine;
		public bool doneWaiting;
    }
	
	private Dictionary<int, TrackedLoadResourceCoroutine> TrackedLoadResourceCoroutines = new Dictionary<int, TrackedLoadResourceCoroutine>();
	
	/// <summary>
	/// Starts LoadResourceCoroutine and returns its load id. The coroutine registers its tracker
	/// before its first yield, so lastLoadId already names it here. If the load ends without ever
	/// yielding, the tracker is already removed and the id refers to nothing.
	/// </summary>
	public int StartLoadResourceCoroutine(string path, System.Type t, string assetBundleName, System.Action<object, object> loadResourceCallback, object loadResourceCallbackParam, bool retryOnError, 
										AssetBundleType assetBundleType = AssetBundleType.None, bool cacheAssetBundle = true, bool unloadAssetBundle = false, bool unloadAllLoadedObjects = false)
	{
		Coroutine coroutine = StartCoroutine(LoadResourceCoroutine(assetBundleType == AssetBundleType.OnDemandLoose, path, t, assetBundleName, loadResourceCallback, loadResourceCallbackParam, retryOnError, assetBundleType, cacheAssetBundle, unloadAssetBundle, unloadAllLoadedObjects));
    	
    	TrackedLoadResourceCoroutine coroutineInfo = null;
    	if (TrackedLoadResourceCoroutines.TryGetValue(lastLoadId, out coroutineInfo))
    	{
    		if (coroutineInfo != null)
    			coroutineInfo.coroutine = coroutine;
    	}
    	
    	return lastLoadId;
	}
	
	/// <summary>
	/// Lets a caller yield until the tracked load finishes. An unknown or already finished id ends
	/// at once.
	/// </summary>
	public IEnumerator EnumerateLoadResourceCoroutine(int loadId)
	{
		TrackedLoadResourceCoroutine tracker = null;
		if( TrackedLoadResourceCoroutines.TryGetValue(loadId, out tracker) && tracker != null && tracker.coroutine != null ) {
			yield return tracker.coroutine;
		}
	}
	
	/// <summary>
	/// Counts tracked loads that have started coroutines and have passed the wait for the memory
	/// and bundle managers.
	/// </summary>
	public int currentlyLoadingCount
	{
		get{
			return TrackedLoadResourceCoroutines.Count(tracker => tracker.Value != null && tracker.Value.coroutine != null && tracker.Value.doneWaiting);
		}
	}
	
	/// <summary>
	/// Stops the coroutine and drops its tracker. The load callback then never runs for that load.
	/// </summary>
	public void StopLoadResourceCoroutine(int loadId)
	{
		TrackedLoadResourceCoroutine coroutine = null;
		if( TrackedLoadResourceCoroutines.TryGetValue(loadId, out coroutine) ) {
			if( coroutine != null && coroutine.coroutine != null ) {
				StopCoroutine(coroutine.coroutine);
			}
			
			TrackedLoadResourceCoroutines.Remove(loadId);
		}
	}
	
	/// <summary>
	/// Waits until the memory manager is idle and the bundle manager is not unloading. It then
	/// finds or downloads the bundle for the fixed path, loads the asset asynchronously, applies
	/// fixups and calls back. If that fails it falls back to Resources. When nothing loads, the
	/// callback receives null. The tracker is removed on every exit.
	/// </summary>
	private IEnumerator LoadResourceCoroutine(bool isODL, string path, System.Type t, string assetBundleName, System.Action<object, object> loadResourceCallback, object loadResourceCallbackParam, bool retryOnError, 
												AssetBundleType assetBundleType = AssetBundleType.None, bool cacheAssetBundle = true, bool unloadAssetBundle = false, bool unloadAllLoadedObjects = false)
    {
    	int thisLoadId = ++lastLoadId;
    	TrackedLoadResourceCoroutine tracker = new TrackedLoadResourceCoroutine();
    	TrackedLoadResourceCoroutines[thisLoadId] = tracker;
    	
		while ((LORNETIASingleton<LORNETIAMemoryManager>.Instance.busy) || (LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.isUnloading)) 
		{
			yield return null;
		}
		tracker.doneWaiting = true;
		
		AssetBundle assetBundle = null;
		bool assetBundleDownloaded = false;
		string fixedPath = FixPath(path, false, assetBundleType);		
		
	    // By operator precedence, OnDemandBundle loads always use bundles, even with
	    // useLocalResources on. Other loads need local resources off and either bundle use
	    // switched on or an on-demand loose load.
	    if ( !useLocalResources && (IsUsingAssetBundles() || isODL) || assetBundleType == AssetBundleType.OnDemandBundle )
		{
            assetBundle = LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetAssetBundleForResource(fixedPath);
			if (assetBundle == null && !string.IsNullOrEmpty(assetBundleName))
            {
				yield return StartCoroutine(DownloadAssetBundle(isODL, 
						(AssetBundle oAssetBundle) => { assetBundle = oAssetBundle; assetBundleDownloaded = true; }, 
						assetBundleName, 
						retryOnError, 
						cacheAssetBundle: cacheAssetBundle,
						bundleType: assetBundleType
				));
            }
		}

		if (assetBundle != null)
		{
			AssetBundleRequest ret = null;
			if (fixedPath != null)
				fixedPath += LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetResourceExtension(fixedPath);

            if (t != null)
                ret = assetBundle.LoadAssetAsync(fixedPath, t);
            else
                ret = assetBundle.LoadAssetAsync(fixedPath);

			if (ret == null && KFFLODManager.IsLowEndDevice())
			{
			    if (t != null)
			        ret = assetBundle.LoadAssetAsync(path, t);
			    else
			        ret = assetBundle.LoadAssetAsync(path);
			}
			
			if (ret != null)
			{
				yield return ret;
				
				// The asset is read only after the request has been yielded to completion.
				UnityEngine.Object resource = (assetBundle == null || ret == null) ? null : ret.asset;
				if (resource != null)
				{
				    // ODL-2155 If the audio mixer is not of an audio asset dont fix it
				    FixLoadedResource(resource);

    				if (loadResourceCallback != null)
    					loadResourceCallback(resource, loadResourceCallbackParam);
					
					// A bundle is unloaded only if this call downloaded it and the caller asked
					// for unloading. A bundle that was already loaded is left alone.
					if (assetBundle != null)
					{
						if (assetBundleDownloaded)
						{
							if (unloadAssetBundle)
				            	LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.UnloadAssetBundle(assetBundle, unloadAllLoadedObjects, true);
						}
					}
					
					TrackedLoadResourceCoroutines.Remove(thisLoadId);
					yield break; // success
				}
			}
		}
		
		// Same unload rule on the failure path, before falling back to Resources.
		if (assetBundle != null)
		{
			if (assetBundleDownloaded)
			{
				if (unloadAssetBundle)
	            	LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.UnloadAssetBundle(assetBundle, unloadAllLoadedObjects, true);
			}
		}
        
        ResourceRequest res = null;

        if (t != null)
		    res = Resources.LoadAsync(GetResourceName(path), t);
        else
            res = Resources.LoadAsync(GetResourceName(path));

        if (res == null && KFFLODManager.IsLowEndDevice())
		{
            if (t != null)
                res = Resources.LoadAsync(path, t); // if low res asset not available use hi res asset
            else
                res = Resources.LoadAsync(path); // if low res asset not available use hi res asset
		}
			
		if (res != null)
		{
			yield return res;
			
			UnityEngine.Object resource = (res == null) ? null : res.asset;
			if (resource != null)
			{
                FixLoadedResource(resource);
                if (loadResourceCallback != null)
					loadResourceCallback(resource, loadResourceCallbackParam);
				
				TrackedLoadResourceCoroutines.Remove(thisLoadId);
				yield break; // success
			}
		}
		
		// Failure is reported through the same callback with a null resource, so callers always
		// hear back once unless the load is stopped.
		if (loadResourceCallback != null)
			loadResourceCallback(null, loadResourceCallbackParam);
				
		TrackedLoadResourceCoroutines.Remove(thisLoadId);
    }

	/// <summary>
	/// Finds a bundle by name, downloading it when missing, and always calls the callback. The
	/// bundle is null when bundles are not in use or the download was cancelled.
	/// </summary>
	public IEnumerator LoadAssetBundleCoroutine(bool isODL, string assetBundleName, Action<AssetBundle, object> loadAssetBundleCallback = null, object loadAssetBundleCallbackParam = null, 
			bool cacheAssetBundle = true, bool showProgressBar = true, AssetBundleType bundleType = AssetBundleType.None, bool retryOnError = true)
    {
            AssetBundleRequest ret = null;
			AssetBundle assetBundle = null;
            bool assetBundleDownloaded = false;
			
	        if ( !useLocalResources && (IsUsingAssetBundles() || isODL) || bundleType == AssetBundleType.OnDemandBundle )
    		{
                assetBundle = LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.GetAssetBundleByName(assetBundleName);
    			if (assetBundle == null && !string.IsNullOrEmpty(assetBundleName))
                {
    				yield return StartCoroutine(DownloadAssetBundle(
    						isODL, oAssetBundle => 
    						{ 
    							assetBundle = oAssetBundle; 
    							assetBundleDownloaded = true; 
    						}, 
    						assetBundleName: assetBundleName, 
    						retryOnError: retryOnError, 
    						cacheAssetBundle: cacheAssetBundle, 
    						showProgressBar: showProgressBar,
    						bundleType: bundleType
    				));
                }
    		}
			
		if (loadAssetBundleCallback != null)
			loadAssetBundleCallback(assetBundle, loadAssetBundleCallbackParam);
    }
    
    /// <summary>
    /// Picks the base URL, lets the bundle manager load the bundle, and reads the outcome from a
    /// fresh LoadAssetBundleCallbackParam. On failure with retryOnError, it shows a retry alert and
    /// waits. Retry repeats the loop, while cancel ends it without calling oOnDownloadComplete.
    /// Without retryOnError, or on success, oOnDownloadComplete receives whatever bundle came back,
    /// which may be null.
    /// </summary>
    private IEnumerator DownloadAssetBundle(bool isODL, Action<AssetBundle> oOnDownloadComplete, string assetBundleName, bool retryOnError, 
											bool cacheAssetBundle = true, bool showProgressBar = true, AssetBundleType bundleType = AssetBundleType.None)
    {
		bool done = false;
		
        while (!done)
        {
			LoadAssetBundleCallbackParam param = new LoadAssetBundleCallbackParam();
			
			
			string bundleUrl = assetBundleBaseURL;
			if( bundleType == AssetBundleType.OnDemandBundle ) {
				bundleUrl = ODBassetBundleBaseURL;
			}
			else if(isODL) {
				bundleUrl = ODLassetBundleBaseURL;
			}

			yield return StartCoroutine(LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.LoadAssetBundleCoroutine(isODL, bundleUrl, assetBundleName, LoadAssetBundleCallback, param, cacheAssetBundle: cacheAssetBundle, showProgressBar: showProgressBar, bundleType: bundleType));
	
		      
	        if (retryOnError && !param.success)
	        {
	            retryDone = false;
	            
	            // Remembers whether the wait indicator was visible, so the retry and cancel
	            // callbacks can show it again after the alert.
	            showWaitIndicator = Singleton<ICWaitIndicator>.Instance == null ? false : Singleton<ICWaitIndicator>.Instance.Shown;
				if (showWaitIndicator)
				{
					Singleton<ICWaitIndicator>.Instance.Hide(true);
				}

		        ShowMessage(
					LORNETIALocalization.Get("!!ERROR_LOADING_ASSETS_TITLE"),
					LORNETIALocalization.Get("!!ERROR_LOADING_ASSETS_BODY"),
					ErrorRetryCallback,
					LORNETIALocalization.Get("!!BUTTON_RETRY")
				);
	        
	            LORNETIADebug.LogCriticalError(LORNETIALocalization.Get("!!ERROR_LOADING_ASSET_TITLE") + " - " + LORNETIALocalization.Get("!!ERROR_LOADING_ASSET_BODY"));
	            
		        while (!retryDone)
		        {
		            yield return null;
		        }
		        
		        if (retryCancelled)
		        {
			        done = true;
		        }
			}
			else
			{
				done = true;
				oOnDownloadComplete(param.assetBundle);
			}
        }
    }
    
	/// <summary>
	/// All temp cache helpers resolve names under Application.temporaryCachePath and swallow
	/// exceptions. Here any error reads as "not present".
	/// </summary>
	public static bool DoesTempCacheDataExist(string filename)
	{
		try{
			string filePath = Path.Combine(Application.temporaryCachePath, filename);
			return File.Exists(filePath);
		}catch(Exception){
		}
		return false;
	}
	
	/// <summary>
	/// Creates missing parent folders first, so names such as "sub/file.bin" work. Write errors are
	/// silently dropped.
	/// </summary>
	public static void SaveTempCacheData(string filename, byte[] bytes)
	{
		try{
			string filePath = Path.Combine(Application.temporaryCachePath, filename);
			FileInfo file = new FileInfo(filePath);
			file.Directory.Create(); // If the directory already exists, this method does not create a new directory.
			File.WriteAllBytes(filePath, bytes);
		}catch(Exception){
		}
	}
	
	/// <summary>
	/// Returns null when the file is missing or cannot be read.
	/// </summary>
	public static byte[] LoadTempCacheData(string filename)
	{
		byte[] bytes = null;
		try{
			string filePath = Path.Combine(Application.temporaryCachePath, filename);
			if( File.Exists(filePath) ){
				byte[] data = File.ReadAllBytes(filePath);
				bytes = data;
			}
		}catch(Exception){
		}
		return bytes;
	}
	
	/// <summary>
	/// Deletes only the files directly inside the temporary cache folder; subfolders and their
	/// files remain. Errors while listing the folder are not caught.
	/// </summary>
	public static void PurgeAllTempCacheData()
	{
		string dir = Application.temporaryCachePath;
		var d = new DirectoryInfo(dir);
		
		var Files = d.GetFiles();
		foreach (FileInfo file in Files) {
			PurgeTempCacheData(file.Name);
		}
	}
	
	public static void PurgeTempCacheData(string filename)
	{
		try{
			string filePath = Path.Combine(Application.temporaryCachePath, filename);
			if( DoesTempCacheDataExist(filename) ){
				File.Delete(filePath);
			}
		}catch(Exception){
		}
	}
	
	/// <summary>
	/// UTF-8 conversion that maps null to null instead of throwing; BytesToString below does the
	/// same in reverse.
	/// </summary>
	public static byte[] StringToBytes(string str)
	{
		if (str == null)
			return null;
	    return Encoding.UTF8.GetBytes(str);
	}
	
	public static string BytesToString(byte[] bytes)
	{
		if (bytes == null)
			return null;
	    return Encoding.UTF8.GetString(bytes);
	}
	
	// Misc fixups
	// -----------
	public bool IsUsingAssetBundles()
	{
		return m_UsingAssetBundles;
	}

	/// <summary>
	/// Returns true when bundles are in use or ForceLoadODBSS is set.
	/// </summary>
	public bool LoadSSFromODB () {
		if (IsUsingAssetBundles ()) {
			return true;
		}
		return ForceLoadODBSS;
	}
 
	public override void OnDestroy()
	{
		base.OnDestroy();
	}
	
	/// <summary>
	/// Applies the fast UI material to the UI graphics under a loaded GameObject, only when the
	/// frame rate is low. Other object types are ignored.
	/// </summary>
	private static void ApplyFastUIShaderForFPS(UnityEngine.Object obj)
	{
		if (KFFLODManager.IsLowFPS())
		{
			GameObject gameObj = obj as GameObject;
			if (gameObj != null)
				ApplyFastUIShaderToChildren(gameObj);
		}
	}
	
	// AssetBundle fixups
	// ------------------
	private static void FixAudioMixers(UnityEngine.Object[] objs)
	{
		if (objs == null)
			return;

		if (!LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles())
			return;
		
		for (int i = 0; i < objs.Length; i++)
		{
			UnityEngine.Object obj = objs[i];
			FixAudioMixers(obj);
		}
	}
	
	/// <summary>
	/// Remaps each AudioSource under a loaded GameObject, inactive children included, to the first
	/// group of the downloader's master mixer whose match on the current group's name succeeds. It
	/// runs only when bundles are in use and a master mixer exists, and leaves sources without a
	/// group or without a match unchanged.
	/// </summary>
	public static void FixAudioMixers(UnityEngine.Object obj)
	{
		if (obj == null)
			return;
			
		if (!LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles())
			return;
			
		AudioMixer masterMixer = LORNETIASingleton<WPAssetBundleDownloader>.Instance.masterMixer;
		if (masterMixer == null)
			return;

		GameObject gameObj = obj as GameObject;
		if (gameObj != null)
		{
			foreach (Component audioSourceComp in gameObj.GetComponentsInChildren(typeof(AudioSource), true))
			{
				AudioSource audioSource = audioSourceComp as AudioSource;
				if (audioSource != null && audioSource.outputAudioMixerGroup != null)
				{
					AudioMixerGroup[] groups = masterMixer.FindMatchingGroups(audioSource.outputAudioMixerGroup.name);
					if (groups != null && groups.Length > 0)
					{
						audioSource.outputAudioMixerGroup = groups[0];
					}
				}
			}
		}
	}
	
	// Shaders
	// -------
	public static void ApplyFastUIShaderToChildren(GameObject parentObj = null)
	{
		if (!KFFLODManager.IsLowFPS())
			return;
		
		Shader fastUIShader = Shader.Find("LORNETIA/LORNETIA_UI_Fast-Default");
		if (fastUIShader != null)
		{
			if( mFastUIMat == null ) {
				mFastUIMat = new Material(fastUIShader);
				mFastUIMat.name = "FastUI";
			}
			
			MaskableGraphic[] mgs = null;
			if (parentObj != null)
				mgs = parentObj.GetComponentsInChildren<MaskableGraphic>(true);
			
			int applyCount = 0;
			foreach (MaskableGraphic mg in mgs ?? new MaskableGraphic[0])
			{
				if (mDefaultUIMat == null && mg.material.name == "Default UI Material") {
					mDefaultUIMat = mg.material;
				}
				if (ApplyFastUIShaderToSingle(mg))
					++applyCount;
			}
		}
	}

	static Material mFastUIMat = null;
	static Material mDefaultUIMat = null;

	/// <summary>
	/// Changes only graphics that use the default UI material or the fast material. A graphic with
	/// a Mask on itself or on any parent keeps the default material. Returns true only when the
	/// fast material was applied.
	/// </summary>
	private static bool ApplyFastUIShaderToSingle(MaskableGraphic mg)
	{
		if (mg == null)
			return false;
		
		if ((mg.material != mDefaultUIMat) && (mg.material != mFastUIMat))
			return false;
		
		if (mg.material == mFastUIMat)
			mg.material = mDefaultUIMat; // Restore before mask check, or else things will appear highlighted
		
		// Don't apply to ones with Masks
		Mask m = mg.gameObject.GetComponent<UnityEngine.UI.Mask>();
		if (m != null)
			return false;
	
		Mask[] myParentMasks = mg.transform.GetComponentsInParent<Mask> (true);
		if(myParentMasks.Length > 0){ // Don't Apply
			return false;
		}
			

		// Now apply shader
		mg.material = mFastUIMat;
		
		return true;
	}
	
	// Misc
	// ----
	public string FixPath(string path, bool forceHighRes = false, AssetBundleType assetBundleType = AssetBundleType.None)
	{
		string assetBundleResourcePathPrefix = forceHighRes ? 
												LORNETIASingleton<WPAssetBundleDownloader>.Instance.Hirez_ResourcePathPrefix : 
												resourcePathPrefix;
		
		switch(assetBundleType)
		{
			case AssetBundleType.OnDemandLoose:
				if (assetBundleResourcePathPrefix != null)
					assetBundleResourcePathPrefix = assetBundleResourcePathPrefix.Replace("/Resources/", "/OnDemandLoose/Resources/");
				break;
			
			case AssetBundleType.OnDemandBundle:
				if (assetBundleResourcePathPrefix != null)
					assetBundleResourcePathPrefix = assetBundleResourcePathPrefix.Replace("/Resources/", "/ODB/Resources/");
				break;
			
			default:
				break;
		}

		if (assetBundleResourcePathPrefix != null)
		{
			if (path != null && path.StartsWith("Assets/Resources/"))
				path = path.Replace("Assets/Resources/", assetBundleResourcePathPrefix);
			else if (path != null && assetBundleResourcePathPrefix != null && !path.StartsWith("Assets/"))
				path = assetBundleResourcePathPrefix + path;
		}
		
		if (!forceHighRes)
		{
			path = LORNETIAUtils.FixPathForLowRes(path);
		}
		
		return path;
	}

	// Utils
	// -----
	public static UnityEngine.Object GetAsset(AsyncOperation a)
	{
		// ODL-2155 If the audio mixer is not of an audio asset dont fix it
		ResourceRequest resReq = a as ResourceRequest;
		if (resReq != null)
		{
			UnityEngine.Object asset = resReq.asset;
    		FixLoadedResource(asset);
    		return asset;
		}
		
		AssetBundleRequest assetBundleReq = a as AssetBundleRequest;
		if (assetBundleReq != null)
		{
			UnityEngine.Object asset = assetBundleReq.asset;
    		FixLoadedResource(asset);
    		return asset;
		}
		
		return null;
	}
	
	//---------------------------------------------
	// builds the full hierarchy path of a game object
	string GetParentPath(GameObject obj)
	{
		Transform tr = obj.transform.parent;
		if(tr == null) {// We've reached the very root, return the gameobject's name
            return obj.name;
		}
        string gameObjectName = tr.name + "/" + obj.name;

		while(tr != null) {	//Not yet reached root

			tr = tr.parent;	// Move ObjectPointer up one level
            if( tr == null ) {// We've reached the very root, return our computed path
				return gameObjectName;
            }
			
            gameObjectName = tr.name + "/" + gameObjectName;
		}
        return string.Empty;
	}
	
	/// <summary>
	/// Both fixups act only on GameObjects and return early for anything else.
	/// </summary>
	public static void FixLoadedResource(UnityEngine.Object resource)
	{
		FixAudioMixers(resource);
		ApplyFastUIShaderForFPS(resource);
	}

	/// <summary>
	/// Replaces the shader on the shared material of every SkinnedMeshRenderer under the object, so
	/// every other renderer using the same material changes too.
	/// </summary>
	public static void DebugMobileShader(UnityEngine.Object resource)
	{
	    GameObject gameobjcet = resource as GameObject;
	    if (gameobjcet != null)
	    {
	        Shader shader = Shader.Find("LORNETIA/Mobile/Diffuse Color");
	
			SkinnedMeshRenderer[] smrs = gameobjcet.GetComponentsInChildren<SkinnedMeshRenderer>();
	        foreach (SkinnedMeshRenderer mRender in smrs)
	        {
	            mRender.sharedMaterial.shader = shader;
	        }
	    }
	}
    
	// Popups
	// -------
    private void ShowMessage(
        string titleText, 
        string bodyText, 
        SimplePopupController.PopupButtonCallback retryCallback, 
        string retryButtonText,
        SimplePopupController.PopupPriority priority = SimplePopupController.PopupPriority.Normal,
        bool ignoreBackButton = false)
    {
        // While an alert is open no second alert is shown. The retry callback runs as soon as the
        // open alert closes.
        if (showingAndroidAlert)
        {
            StartCoroutine(WaitForAndroidAlertToClose(retryCallback));
        }
        else
        {
            ShowAndroidAlert(titleText, bodyText, retryCallback, retryButtonText);
        }
    }
    
    private bool showingAndroidAlert = false;
    /// <summary>
    /// Callbacks for shown alerts. New ones are inserted at the front and the closing events take
    /// from the front, so the most recent alert's callback runs first.
    /// </summary>
    List<SimplePopupController.PopupButtonCallback> alertRetryCallbackStack = new List<SimplePopupController.PopupButtonCallback>();
    
    // This event will fire when the user clicks one of the buttons on the alert
    void AlertButtonClickedEvent( string button )
    {
    	showingAndroidAlert = false;
    	
    	if (alertRetryCallbackStack.Count > 0)
    	{
    		SimplePopupController.PopupButtonCallback alertRetryCallback = alertRetryCallbackStack[0];
    		alertRetryCallbackStack.RemoveAt(0);
    		if (alertRetryCallback != null)
    			alertRetryCallback();
    	}
    }
    
    IEnumerator WaitForAndroidAlertToClose( SimplePopupController.PopupButtonCallback retryCallback)
    {
    	while (showingAndroidAlert)
    		yield return null;
    	
    	if (retryCallback != null)
    		retryCallback();
    }
    
    /// <summary>
    /// Sets the flag before showing the alert so ShowMessage queues any later message behind it.
    /// </summary>
    void ShowAndroidAlert(string titleText, string bodyText, SimplePopupController.PopupButtonCallback retryCallback, string retryButtonText)
    {
    	showingAndroidAlert = true;

    	alertRetryCallbackStack.Insert(0, retryCallback);
		EtceteraAndroid.showAlert(titleText, bodyText, retryButtonText);
    }
    
    // This event will fire when the user cancels the dialog box by touching off of it, or hitting the back button
    void AlertCancelledEvent()
    {
    	showingAndroidAlert = false;
    	
    	if (alertRetryCallbackStack.Count > 0)
    	{
    		SimplePopupController.PopupButtonCallback alertRetryCallback = alertRetryCallbackStack[0];
    		alertRetryCallbackStack.RemoveAt(0);
    		if (alertRetryCallback != null)
    			alertRetryCallback();
    	}
    }
}
