/*
 * Once FadeStartDelay seconds have passed, lowers the _TintColor alpha of each child renderer's
 * material every frame until it reaches zero, then stops.
 */
using UnityEngine;
using System.Collections.Generic;

public class VFX_MeshFadeOut : MonoBehaviour {

	public float FadeStartDelay = 2; 
	public float FadeSpeed = 1;
	private float mAlpha = 1;

	private List<Material> mCurrentMats;
	private bool mInitDone = false;

	private float mTimer;
	private bool mFadeDone=false;
	
	void Start()
	{
		Init ();
	}

	void Init () {
		mCurrentMats = new List<Material>();
		Renderer[] RendererComponents = GetComponentsInChildren<Renderer>(true);
		foreach (Renderer r in RendererComponents)
		{
			Material mat = r.material;
			if (mat != null)
			{
				mCurrentMats.Add(mat);
			}
		}
		mInitDone = true;
	}

	// Update is called once per frame
	void Update () {
		if(mFadeDone)
		{
			return;
		}

		if(!mInitDone)
		{
			Init ();
		}

		mTimer += Time.deltaTime;
		if(mTimer>=FadeStartDelay)
		{
			// With FadeSpeed 2, alpha falls from 1 to 0 over about two seconds. It may dip
			// slightly below zero on the last frame.
			mAlpha -= Time.deltaTime / FadeSpeed;
			foreach (Material mat in mCurrentMats)
			{
				// Materials without _TintColor are skipped and do not fade.
				if (mat.HasProperty("_TintColor"))
				{
					Color c = mat.GetColor("_TintColor");
					c.a = mAlpha;
					mat.SetColor("_TintColor",c);
				}
			}
			if(mAlpha<=0)
			{
				mFadeDone = true;
			}
		}
	}
}
