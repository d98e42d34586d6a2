/*
 * Loads Unity scenes by name in four ways (plain, additive, async and additive async) and prefers
 * a "low_" variant of the scene on low-end devices when that variant can be loaded. Every entry
 * point does the same preparation: it releases queued asset bundles when bundles are in use,
 * records FPS data if a recorder exists, and moves the current name into the previous one. A
 * coroutine then counts the load as in flight and fires levelLoadedCallback subscribers when its
 * load step ends. Audio mixers are fixed on all GameObjects, right away for plain loads and after
 * completion for async ones. A flag-guarded Android progress dialog can be hidden on the next
 * scene load and re-shown after a resume.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Facebook.Unity;

public class LORNETIASceneManager : LORNETIASingleton<LORNETIASceneManager>
{
	public delegate void LoadLevelAsyncCallback();
	
	/// <summary>
	/// Backing delegate for levelLoadedCallback. The attribute hides it from the debugger view.
	/// Each load coroutine invokes it once its load step has finished.
	/// </summary>
	[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
	private LoadLevelAsyncCallback ccs;
	
	protected string currentLevelName;
	
	protected string prevLevelName;
	
	/// <summary>
	/// Raised when a load coroutine starts and lowered when it resumes, so IsBusy reports whether
	/// any load is still pending.
	/// </summary>
	private int mLevelLoadCounter;
	
	public event LoadLevelAsyncCallback levelLoadedCallback
	{
		add
		{
			// Compare-exchange loop: it builds the combined delegate from the value it read and
			// stores it only if the field still holds that value, retrying otherwise, so
			// concurrent subscribes never drop a handler.
			LoadLevelAsyncCallback levelLoadAsyncCallback = ccs;
			LoadLevelAsyncCallback levelLoadAsyncCallback2;
			do
			{
				levelLoadAsyncCallback2 = levelLoadAsyncCallback;
				levelLoadAsyncCallback = System.Threading.Interlocked.CompareExchange(ref ccs, (LoadLevelAsyncCallback)System.Delegate.Combine(levelLoadAsyncCallback2, value), levelLoadAsyncCallback);
			}
			while (levelLoadAsyncCallback != levelLoadAsyncCallback2);
		}
		remove
		{
			// Same retry pattern with Delegate.Remove; removing a handler that was never added
			// leaves the list as it was.
			LoadLevelAsyncCallback levelLoadAsyncCallback = ccs;
			LoadLevelAsyncCallback levelLoadAsyncCallback2;
			do
			{
				levelLoadAsyncCallback2 = levelLoadAsyncCallback;
				levelLoadAsyncCallback = System.Threading.Interlocked.CompareExchange(ref ccs, (LoadLevelAsyncCallback)System.Delegate.Remove(levelLoadAsyncCallback2, value), levelLoadAsyncCallback);
			}
			while (levelLoadAsyncCallback != levelLoadAsyncCallback2);
		}
	}
	
	public bool progressDialogShown
	{
		get;
		set;
	}
	
	public string CurrentLevelName
	{
		get { return this.currentLevelName; }
	}

    public string PrevLevelName
    {
        get { return this.prevLevelName; }
    }
	
	
	
	/// <summary>
	/// Example: on a low-end device "Arena" becomes "low_Arena", while "low_Arena" is returned
	/// unchanged so the prefix is never doubled; on other devices the name passes through as is.
	/// </summary>
	public static string GetLevelName(string name)
	{
		if(KFFLODManager.IsLowEndDevice() && !name.StartsWith("low_"))
		{
			return "low_" + name;
		}
		return name;
	}

    /// <summary>
    /// Loads the Sceme Synchronously
    /// </summary>
    /// <param name="name"></param>
	public void LoadLevel(string name)
	{
		// Null or empty names return before any state changes, so prevLevelName and
		// currentLevelName keep their values.
		if(name == null || name.Length <= 0)
			return;
		
		
        if (LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles())
        {
            LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.UnloadQueuedAssetBundles();
        }
		
		if(Singleton<FPSRecorder>.HasInstance) {
			Singleton<FPSRecorder>.Instance.RecordAndReset();
		}
		
		// Captured before currentLevelName is overwritten, so PrevLevelName always refers to the
		// scene that was active when this call began.
		prevLevelName = currentLevelName;
		string currentLevelTest = GetLevelName(name);
		
		// Falls back to the requested name when the resolved one cannot be loaded; for example,
		// "low_Arena" is missing, so "Arena" is used.
		if(Application.CanStreamedLevelBeLoaded(currentLevelTest))
		{
			currentLevelName = currentLevelTest;
		}
		else
		{
			currentLevelName = name;
		}

        //Let's make sure audio listener is properly configured.
        FixAudioMixersInLevel();

        // The coroutine issues the actual load, so the audio fix above has already run over the
        // objects of the scene that is still loaded.
        StartCoroutine(DoLevelLoad(currentLevelName));
	}
	
	/// <summary>
	/// Same preparation as LoadLevel, but the scene is added to the loaded ones; currentLevelName
	/// still switches to the added scene's name.
	/// </summary>
	public void LoadLevelAdditive(string name)
    {
        if (name == null || name.Length <= 0)
            return;

        if (LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles())
        {
            LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.UnloadQueuedAssetBundles();
        }

        if (Singleton<FPSRecorder>.HasInstance)
        {
            Singleton<FPSRecorder>.Instance.RecordAndReset();
        }

        prevLevelName = currentLevelName;
        string currentLevelTest = GetLevelName(name);

        if (Application.CanStreamedLevelBeLoaded(currentLevelTest))
        {
            currentLevelName = currentLevelTest;
        }
        else
        {
            currentLevelName = name;
        }

        //Let's make sure audio listener is properly configured.
        FixAudioMixersInLevel();

        StartCoroutine(DoLevelLoadAdditive(currentLevelName));
    }

    /// <summary>
    /// Loads the Scene Asynchronously
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public AsyncOperation LoadLevelAsync(string name)
	{
		// Forwards with no callback; completion is still reported through levelLoadedCallback.
		return LoadLevelAsync(name, null);
	}

	/// <summary>
	/// Returns null for an empty name, otherwise the running AsyncOperation so callers can poll its
	/// progress.
	/// </summary>
	public virtual AsyncOperation LoadLevelAsync(string name, LoadLevelAsyncCallback cb)
	{
		if(name == null || name.Length <= 0)
			return null;
		
        if (LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles())
        {
            LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.UnloadQueuedAssetBundles();
        }
		
		if(Singleton<FPSRecorder>.HasInstance) {
			Singleton<FPSRecorder>.Instance.RecordAndReset();
		}
		
		prevLevelName = currentLevelName;
		string currentLevelTest = GetLevelName(name);
		
		if(Application.CanStreamedLevelBeLoaded(currentLevelTest))
		{
			currentLevelName = currentLevelTest;
		}
		else
		{
			currentLevelName = name;
		}
		
		// The load starts before both coroutines below, and each of them waits on this same
		// operation.
		AsyncOperation ao = Application.LoadLevelAsync( currentLevelName );

        //Let's make sure audio listener is properly configured....when the operation is done.
        FixAudioMixersInLevel(ao);
        // DoLevelLoadAsync yields on ao, so subscribers fire only after the load has completed.
        StartCoroutine(DoLevelLoadAsync(ao));
		
		return ao;
	}
	
	public AsyncOperation LoadLevelAdditiveAsync(string name)
	{
		return LoadLevelAdditiveAsync(name, null);
	}

	public virtual AsyncOperation LoadLevelAdditiveAsync(string name, LoadLevelAsyncCallback cb)
	{
		if(name == null || name.Length <= 0)
			return null;
		
        if (LORNETIASingleton<LORNETIAResourceManager>.Instance.IsUsingAssetBundles())
        {
            LORNETIASingleton<LORNETIAAssetBundleManager>.Instance.UnloadQueuedAssetBundles();
        }
		
		if(Singleton<FPSRecorder>.HasInstance) {
			Singleton<FPSRecorder>.Instance.RecordAndReset();
		}
		
		prevLevelName = currentLevelName;
		string currentLevelTest = GetLevelName(name);
		
		if(Application.CanStreamedLevelBeLoaded(currentLevelTest))
		{
			currentLevelName = currentLevelTest;
		}
		else
		{
			currentLevelName = name;
		}
		
		// Additive counterpart of the async load; the preceding steps match LoadLevelAsync
		// exactly.
		AsyncOperation ao = Application.LoadLevelAdditiveAsync( currentLevelName );

        //Let's make sure audio listener is properly configured....when the operation is done.
        FixAudioMixersInLevel(ao);
        StartCoroutine(DoLevelLoadAsync(ao));
		
		return ao;
	}
	
	/// <summary>
	/// Raises the counter, requests the load, yields one frame, then lowers the counter and
	/// notifies subscribers, so IsBusy stays true for about one frame.
	/// </summary>
	private IEnumerator DoLevelLoad(string levelName)
	{
		mLevelLoadCounter++;

        Application.LoadLevel(levelName);
        yield return null;	// Wait for level to start loading

        mLevelLoadCounter--;

		//Examine the callbacks
        if (ccs != null)
		{
			ccs();
		}

	}

    private IEnumerator DoLevelLoadAdditive(string levelName)
    {
        mLevelLoadCounter++;

        Application.LoadLevelAdditive(levelName);
        yield return null;   // Wait for level to start loading

        mLevelLoadCounter--;

        //Examine the callbacks
        if (ccs != null)
        {
            ccs();
        }

    }
	
	/// <summary>
	/// Yielding the AsyncOperation suspends the coroutine until it reports done, so the counter
	/// covers the whole async load.
	/// </summary>
	private IEnumerator DoLevelLoadAsync(AsyncOperation ao)
	{
		mLevelLoadCounter++;
		
		yield return ao;
        mLevelLoadCounter--;

        //Examine the callbacks
        if (ccs != null)
            ccs();
	}

    //unity bug: Maybe you have more than one AudioListener component in your scene?
    private void FixAudioMixersInLevel()
    {
        // Hands every GameObject that FindObjectsOfType returns to FixAudioMixers, one at a time.
        UnityEngine.Object[] iarr = FindObjectsOfType(typeof(GameObject));
        for (int i = 0; i < iarr.Length; i++)
        {
            LORNETIAResourceManager.FixAudioMixers(iarr[i]);
        }
    }

    private void FixAudioMixersInLevel(AsyncOperation ao)
    {
        StartCoroutine(FixAudioMixersInLevelCoroutine(ao));
    }
    
    /// <summary>
    /// Polls once per frame until ao is done; a null ao skips the wait and runs the fix
    /// immediately.
    /// </summary>
    IEnumerator FixAudioMixersInLevelCoroutine(AsyncOperation ao)
    {
        //wait for the operation to end
        while (ao != null && !ao.isDone)
        {
            yield return null;
        }
        //now do what you left off earlier
        FixAudioMixersInLevel();

    }

    /// <summary>
    /// The progressDialogShown flag makes repeated show calls open the dialog only once, and hide
    /// calls act only when it is flagged as shown.
    /// </summary>
    public void ShowBusyIcon(bool show)
	{		
		if(show == true)
		{
			if(progressDialogShown == false)
			{
				progressDialogShown = true;
				
				EtceteraAndroid.showProgressDialog(string.Empty, string.Empty);
			}
		}
		else
		{
			if(progressDialogShown == true)
			{
				progressDialogShown = false;
				
				EtceteraAndroid.hideProgressDialog();
			}
		}
	}
	
	public bool hideBusyIconWhenLevelLoaded
	{
		get;
		set;
	}
	
	/// <summary>
	/// One-shot: the flag is cleared before the dialog is hidden, so only the first scene load
	/// after setting it hides the icon.
	/// </summary>
	private void OnLevelWasLoaded(int i)
	{
		if(hideBusyIconWhenLevelLoaded)
		{
			hideBusyIconWhenLevelLoaded = false;
			ShowBusyIcon(false);
		}
	}
	
	/// <summary>
	/// While the dialog is flagged as shown, pausing hides it and resuming hides it and shows it
	/// again; progressDialogShown stays true either way.
	/// </summary>
	private void OnApplicationPause(bool paused)
	{
		if(progressDialogShown == true)
		{
			if(paused == true)
			{
				EtceteraAndroid.hideProgressDialog();
			}
			else
			{
				EtceteraAndroid.hideProgressDialog();
				EtceteraAndroid.showProgressDialog(string.Empty, string.Empty);
			}
		}
	}
	
	/// <summary>
	/// True while at least one load coroutine sits between its increment and its decrement.
	/// </summary>
	public bool IsBusy()
	{
		return mLevelLoadCounter > 0;
	}
}
