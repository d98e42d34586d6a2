/*
 * Runs a debug panel for checking performance. It shows frames per second in a text field and
 * stays invisible for five seconds. Setup then shows the panel and records the canvases (except
 * its own), the cameras (except any used as a canvas's worldCamera) and the lights, with their
 * enabled and shadow states keyed by instance ID. The Set methods, which take a Toggle or a bool,
 * switch each group off or restore the recorded states. An immediate-mode GUI adds buttons that
 * drive LowEndManager.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class PerfProfiler : MonoBehaviour 
{
	/// <summary>
	/// This holds the enabled state captured in Setup for cameras, canvases and lights alike, keyed
	/// by instance ID.
	/// </summary>
	public Dictionary<int, bool> boolsTable;
	public Dictionary<int, LightShadows> shadowsTable;
	public Camera[] cameras;
	public Canvas[] canvases;
	public Light[] lights;
	public Toggle[] toggles;
	public bool cameraEnable;
	public bool canvasEnable;
	public bool lightEnable;
	public bool shadowEnable;
	
	public Text fpsField;
	float frames;
	float time;

	void Start()
	{
		CanvasGroup cg = GetComponent<CanvasGroup>();
		// A CanvasGroup is required on this object; the panel stays hidden until Setup runs.
		cg.alpha = 0;
		
		boolsTable = new Dictionary<int, bool>();
		shadowsTable = new Dictionary<int, LightShadows>();
		
		cameraEnable = true;
		canvasEnable = true;
		lightEnable = true;
		shadowEnable = true;
		
		// A child named "fps" with a Text component is required.
		fpsField = transform.Find("fps").GetComponent<Text>();
		fpsField.text = "0fps";
		frames = 0;
		time = 0;
		
		Invoke("Setup", 5f);
	}
	
	void Update()
	{
		// Unscaled time keeps the count correct when the time scale changes; for example, 58
		// frames over 1.02 s shows 57fps.
		time += Time.unscaledDeltaTime;
		frames ++;
		
		if (time >= 1f)
		{
			int fps = Mathf.RoundToInt(frames / time);
			fpsField.text = fps+"fps";
			frames = 0;
			time = 0;
		}
		
		if (toggles != null)
		{
			foreach(Toggle tog in toggles)
			{
				// Any IgnoreButtonInput found on a toggle is destroyed; this runs every frame once
				// Setup has filled toggles.
				IgnoreButtonInput ibi = tog.GetComponent<IgnoreButtonInput>();
				
				if (!ibi)
				{
					continue;
				}
				
				if (ibi)
				{
					Destroy(ibi);
				}
			}
		}
	}
	
	public void Setup()
	{
		CanvasGroup cg = GetComponent<CanvasGroup>();
		cg.alpha = 1;
		
		Canvas self_canvas = GetComponentInParent<Canvas>();
		canvases = FindObjectsOfType<Canvas>();
		
		List<Canvas> canvasList = new List<Canvas>(canvases);
		// The panel's own canvas is left out so that disabling canvases cannot hide the panel.
		canvasList.Remove(self_canvas);
		canvases = canvasList.ToArray();
		
		cameras = FindObjectsOfType<Camera>();
		
		List<Camera> cameraList = new List<Camera>(cameras);
		
		foreach(Canvas canvas in canvases)
		{
			if (canvas.worldCamera)
			{
				// Cameras that render a canvas are left out of the camera group.
				cameraList.Remove(canvas.worldCamera);
			}
			
			boolsTable[canvas.GetInstanceID()] = canvas.enabled;
		}
		
		cameras = cameraList.ToArray();
		
		foreach(Camera camera in cameras)
		{
			boolsTable[camera.GetInstanceID()] = camera.enabled;
		}
		
		lights = FindObjectsOfType<Light>();
		
		foreach(Light light in lights)
		{
			boolsTable[light.GetInstanceID()] = light.enabled;
			shadowsTable[light.GetInstanceID()] = light.shadows;
		}
		
		// A child named "buttons" holding the Toggles is required.
		toggles = transform.Find("buttons").GetComponentsInChildren<Toggle>();
	}
	
	public void EnableCameras()
	{
		cameraEnable = true;
		// The Enable and Disable methods rely on the arrays and tables that Setup fills, so
		// objects created after Setup are not tracked.
		for (int i=0; i < cameras.Length; i++)
		{
			if (cameras[i])
			{
				// This restores the recorded state rather than forcing true, so a camera that was
				// off at Setup stays off.
				cameras[i].enabled = boolsTable[cameras[i].GetInstanceID()];
			}
		}
	}
	public void DisableCameras()
	{
		cameraEnable = false;
		for (int i=0; i < cameras.Length; i++)
		{
			if (cameras[i])
			{
				cameras[i].enabled = false;
			}
		}
	}
	public void SetCameras(Toggle v)
	{
		SetCameras(v.isOn);
	}
	public void SetCameras(bool v)
	{
		if (v == true)
		{
			EnableCameras();
		}
		else
		{
			DisableCameras();
		}
	}
	
	public void EnableCanvases()
	{
		canvasEnable = true;
		for (int i=0; i < canvases.Length; i++)
		{
			if (canvases[i])
			{
				canvases[i].enabled = boolsTable[canvases[i].GetInstanceID()];
			}
		}
	}
	public void DisableCanvases()
	{
		canvasEnable = false;
		for (int i=0; i < canvases.Length; i++)
		{
			if (canvases[i])
			{
				canvases[i].enabled = false;
			}
		}
	}
	public void SetCanvases(Toggle v)
	{
		SetCanvases(v.isOn);
	}
	public void SetCanvases(bool v)
	{
		if (v == true)
		{
			EnableCanvases();
		}
		else
		{
			DisableCanvases();
		}
	}
	
	public void EnableLights()
	{
		lightEnable = true;
		for (int i=0; i < lights.Length; i++)
		{
			if (lights[i])
			{
				// A light that was on at Setup is switched back on here, including one turned off
				// later by LowEndManager.Init.
				lights[i].enabled = boolsTable[lights[i].GetInstanceID()];
			}
		}
	}
	public void DisableLights()
	{
		lightEnable = false;
		for (int i=0; i < lights.Length; i++)
		{
			if (lights[i])
			{
				lights[i].enabled = false;
			}
		}
	}
	public void SetLights(Toggle v)
	{
		SetLights(v.isOn);
	}
	public void SetLights(bool v)
	{
		if (v == true)
		{
			EnableLights();
		}
		else
		{
			DisableLights();
		}
	}
	
	public void EnableShadows()
	{
		shadowEnable = true;
		for (int i=0; i < lights.Length; i++)
		{
			if (lights[i])
			{
				// This restores the shadow mode captured at Setup, which can undo LowEndManager's
				// shadow removal.
				lights[i].shadows = shadowsTable[lights[i].GetInstanceID()];
			}
		}
	}
	public void DisableShadows()
	{
		shadowEnable = false;
		for (int i=0; i < lights.Length; i++)
		{
			if (lights[i])
			{
				lights[i].shadows = LightShadows.None;
			}
		}
	}
	public void SetShadows(Toggle v)
	{
		SetShadows(v.isOn);
	}
	public void SetShadows(bool v)
	{
		if (v == true)
		{
			EnableShadows();
		}
		else
		{
			DisableShadows();
		}
	}
	
	void OnGUI()
	{
		GUILayout.BeginVertical(GUILayout.Width(200));
		
		if (GUILayout.Button("Add LowEndMgr", GUILayout.Height(40)))
		{
			LowEndManager.Instance.Init();
		}
		
		if (GUILayout.Button("Resolution 50%", GUILayout.Height(40)))
		{
			// LowEndManager.SetResolution adds CameraResolution to the main camera only once, so
			// after one of these buttons is pressed the others do not change the quality.
			LowEndManager.Instance.SetResolution(0.5f);
		}
		
		if (GUILayout.Button("Resolution 75%", GUILayout.Height(40)))
		{
			LowEndManager.Instance.SetResolution(0.75f);
		}
		
		if (GUILayout.Button("Resolution 85%", GUILayout.Height(40)))
		{
			LowEndManager.Instance.SetResolution(0.85f);
		}
		
		if (GUILayout.Button("Hide", GUILayout.Height(40)))
		{
			// Deactivating the object also stops OnGUI, so the buttons disappear with it.
			gameObject.SetActive(false);
		}
		
		GUILayout.EndVertical();
	}
}
