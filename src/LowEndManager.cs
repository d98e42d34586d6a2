/*
 * Applies low-end settings to a scene through a singleton that is found or created on first use.
 * Init runs once: it removes shadows from every light, turns off every light whose name lacks
 * "main", and sets a fixed ambient colour. SetResolution attaches CameraResolution to a camera for
 * reduced-resolution rendering. A static helper swaps listed shaders for replacements across a
 * hierarchy's materials and can set a tint colour.
 */
using UnityEngine;

using System.Collections.Generic;

public class LowEndManager : MonoBehaviour 
{
    static private LowEndManager mInstance;

    static public LowEndManager Instance
    {
        get
        {
            // This uses Unity's null check, so a destroyed instance is looked up again or
            // recreated.
            if(mInstance)
                return mInstance;

            mInstance = FindObjectOfType<LowEndManager>();

            if(mInstance)
                return mInstance;
            
			return mInstance=new GameObject("LowEndManager").AddComponent<LowEndManager>();
        }
    }
    
	public List<Light> lights;
	
	bool active = false;
	
	float cameraQuality=0.5f;

	public void InitDelayed(float p_delay)
	{
		// Init is named here as a string, so renaming the method requires changing this call too.
		Invoke("Init", p_delay);
	}
	public void Init()
	{
			// This guard makes later calls do nothing; active is set only after all the work is
			// done.
			if (active == true)
			{
				return;
			}
			
			name = "LowEndManager";
			
			// disable shadows
			lights = new List<Light>(FindObjectsOfType<Light>());
			for (int i=0; i < lights.Count; i++)
			{
				if (lights[i])
				{
					lights[i].shadows = LightShadows.None;
				}
			}
			
			// except of main light
			for (int i=0; i < lights.Count; i++)
			{
				// The match ignores case, so names like "MainLight" or "Sun_main" count. The index
				// steps back after RemoveAt so the next entry is not skipped. After this loop the
				// list holds only the lights about to be disabled; main lights stay on but have
				// also lost their shadows.
				if (lights[i].name.ToLower().IndexOf("main") >= 0)
				{
					lights.RemoveAt(i--);
				}
			}
			
			// disable lights except of main light
			for (int i=0; i < lights.Count; i++)
			{
				lights[i].enabled = false;
			}
			
			RenderSettings.ambientLight = LOWEND_SCENE_AMBIENTCOLOR;
			
			active = true;
	}
	
	public void SetResolution(float p_quality, Camera p_camera = null)
	{
		// If the camera already has a CameraResolution, its quality is left unchanged, so only the
		// first call's quality takes effect.
		Camera cam = p_camera ? p_camera : Camera.main;
		
		CameraResolution cr = cam.gameObject.GetComponent<CameraResolution>();
		if (cr)
		{
			return;
		}
		
		cr = cam.gameObject.AddComponent<CameraResolution>();
		// This is set before the component's first Update, which passes quality to Resize.
		cr.quality = p_quality;
	}
	
	private static Color BODY_ACC_COLOR = new Color(0.75f, 0.75f, 0.75f, 1);
	private static Color EYE_COLOR = new Color(1, 1, 1, 1);
	private static Color LOWEND_SCENE_AMBIENTCOLOR = new Color(0.78f, 0.76f, 0.73f, 1);
	
	public class ShaderReplacementInfo
	{
		public string	oldShaderName;
		public string	newShaderName;
		
		public string	colorName;
		public Color 	color;
		public ShaderReplacementInfo(string oldshadername, string newshadername, string colorname, Color c)
		{
			oldShaderName = oldshadername;
			newShaderName = newshadername;
			colorName = colorname;
			color = c;
		}
	}

	/// <summary>
	/// Each entry maps one source shader name to a replacement and a tint; the last two use white
	/// instead of the grey body colour.
	/// </summary>
	private static ShaderReplacementInfo[] wrestlerReplacedShaders = 
	{
		new ShaderReplacementInfo("Standard (Specular setup)", "LORNETIA/Mobile/Diffuse Color", "_TintColor", BODY_ACC_COLOR),
		new ShaderReplacementInfo("Standard (Specular setup) Double Side", "LORNETIA/Mobile/Diffuse Color - double side", "_TintColor", BODY_ACC_COLOR),
		new ShaderReplacementInfo("Standard (Specular setup) NoGGX", "LORNETIA/Mobile/Diffuse Color", "_TintColor", BODY_ACC_COLOR),
		
		new ShaderReplacementInfo("Mobile/Bumped Specular", "LORNETIA/Mobile/Diffuse Color", "_TintColor", EYE_COLOR),
		new ShaderReplacementInfo("LORNETIA/Mobile/Bumped Specular Double Side", "LORNETIA/Mobile/Diffuse Color - double side", "_TintColor", EYE_COLOR)
	};

	public static void FixShadersInWrestler(GameObject wrestler, bool forceLow = false)
	{
		// Replacement runs when KFFLODManager.IsLowEndDevice() returns true or when forceLow is
		// set.
		if(KFFLODManager.IsLowEndDevice() || forceLow)
			ReplaceShadersInObject(wrestler, wrestlerReplacedShaders);
	}
	
	public static void ReplaceShadersInObject(GameObject wrestler, ShaderReplacementInfo[] infoArray)
	{
		if (wrestler != null && infoArray != null)
		{
			Renderer[] childrenRenderers = wrestler.GetComponentsInChildren<Renderer>(true);
			foreach (Renderer renderer in childrenRenderers)
			{
				// renderer.materials gives this renderer its own material instances, so the shader
				// change does not touch shared material assets.
				Material[] materials = renderer.materials;
				foreach (Material material in materials)
				{
					foreach (ShaderReplacementInfo info in infoArray)
					{
						if (material.shader.name == info.oldShaderName)
						{
							Shader newShader = Shader.Find(info.newShaderName);
							// If the replacement shader is not found, the loop goes on to later
							// entries. The first entry whose shader is found wins, and break ends
							// the search for that material.
							if (newShader != null)
							{
								material.shader = newShader;
								
								// added to set a specific shader param (for now)
								if (!string.IsNullOrEmpty(info.colorName) && material.HasProperty(info.colorName))
								{
									material.SetColor(info.colorName, info.color);
								}
								
								break;
							}
						}
					}
				}
			}
		}
	}
}
