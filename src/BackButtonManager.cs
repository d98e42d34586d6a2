using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The device back key (Escape). Handlers stack up in the order they are added, and a press calls
/// the top one only; nothing happens while input is locked (InputLock) or the stack is empty.
/// Handlers whose object has been destroyed are dropped.
/// </summary>
public class BackButtonManager : Singleton<BackButtonManager>
{
	/// <summary>
	/// Escape, the key Unity reports for the device back button (KeyCode.Escape is 27).
	/// </summary>
	private const KeyCode BackKey = KeyCode.Escape;

	private readonly List<Action> mBackCalls = new List<Action>();

	public void AddBackCall(Action call)
	{
		if (call != null)
		{
			mBackCalls.Add(call);
		}
	}

	/// <summary>
	/// Removes every registration of the call (delegates are equal for the same object and
	/// method), so a handler removed and added again is on the stack once.
	/// </summary>
	public void RemoveBackCall(Action call)
	{
		mBackCalls.RemoveAll(registered => registered == call);
	}

	protected override void Awake()
	{
		base.Awake();
		if (!KeepOnlyFirst())
		{
			return;
		}
	}

	private void Update()
	{
		if (!Input.GetKeyDown(BackKey) || InputLock.IsLocked(false))
		{
			return;
		}
		mBackCalls.RemoveAll(IsGone);
		if (mBackCalls.Count == 0)
		{
			return;
		}
		Action top = mBackCalls[mBackCalls.Count - 1];
		try
		{
			top();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	/// <summary>
	/// True for a handler on an engine object that has been destroyed.
	/// </summary>
	private static bool IsGone(Action call)
	{
		UnityEngine.Object owner = call.Target as UnityEngine.Object;
		return !ReferenceEquals(owner, null) && owner == null;
	}
}
