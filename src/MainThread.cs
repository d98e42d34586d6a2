using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Queues work from any thread to run in Update on the main thread.
/// </summary>
public class MainThread : Singleton<MainThread>
{
	private Action actions;	
	private object invokeLock = new object();
	private EventWaitHandle wait = new EventWaitHandle(false, EventResetMode.AutoReset);
	private EventWaitHandle waitAlt = new EventWaitHandle(false, EventResetMode.AutoReset);
	
	public delegate IEnumerator Coroutine();
	private List<Coroutine> coroutines = new List<Coroutine>();
		
	public void Call(Action action)
	{
		lock(invokeLock)
		{
			actions += action;
		}
	}
	
	public void CallCoroutine(Coroutine coroutine)
	{
		lock(invokeLock)
		{
			coroutines.Add(coroutine);
		}
	}
	
	/// <summary>
	/// Blocks until this action has run in Update. Calling it on the main thread would
	/// wait forever.
	/// </summary>
	public void CallAndBlock(Action action)
	{
		if(action == null)
			throw new ArgumentNullException("action");
		
		ManualResetEvent done = new ManualResetEvent(false);
		lock(invokeLock)
		{
			actions += delegate { try { action(); } finally { done.Set(); } };
		}
		
		done.WaitOne();
		done.Close();
	}
	
	void Update()
	{
		if(actions != null || coroutines.Count > 0)
		{
			Action tempActions = null;
			List<Coroutine> tempCoroutines = null;
			EventWaitHandle tempWait;
			lock(invokeLock)
			{
				tempActions = actions;
				actions = null;
				tempCoroutines = coroutines;
				coroutines = new List<Coroutine>();
				
				//final act of safe threading:  A reference shuffle
				//this provides a layer of double buffering to mitigate issues with comms between threads
				tempWait = wait;
				wait = waitAlt;
				waitAlt = tempWait;
			}
				
			if(tempActions != null)
				tempActions();
			
			if(tempCoroutines != null)
			{
				foreach(Coroutine coroutine in tempCoroutines)
				{
					// Coroutines owned by an active MonoBehaviour run on that owner; others run
					// here.
					MonoBehaviour behaviour = coroutine.Target as MonoBehaviour;
					if(behaviour != null && behaviour.gameObject.activeInHierarchy)
						behaviour.StartCoroutine(coroutine());
					else
						StartCoroutine(coroutine());
				}
			}

			tempWait.Set();
		}
	}
}
