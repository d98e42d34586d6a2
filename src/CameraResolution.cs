/*
 * Renders a camera at a reduced resolution and shows the result full-screen. Start lowers the
 * camera's depth by one and keeps the old value. Each Update calls Resize, which rebuilds only
 * when the screen size changed or the render texture was lost. A rebuild makes a render texture
 * scaled by quality and points the camera at it. It also creates an orthographic helper camera, at
 * the old depth so it draws after the source, looking at a quad that shows that texture and is
 * scaled to fill its view.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class CameraResolution : MonoBehaviour 
{
	public RenderTexture 	target;
	public Material 		material;
	public Camera 			aux;
	public Transform		plane;
	private float			m_screen_w;
	private float			m_screen_h;
	private float			camDepth;
	public float quality=0.1f;

	public Camera camera
	{
		get {
			return GetComponent<Camera>();
		}
	}
	
	protected void Start()
	{
		// Zero sizes make the first Resize call rebuild.
		m_screen_w = m_screen_h = 0;
		camDepth=camera.depth;
		camera.depth -= 1;
	}
	public void Resize(float p_quality)
	{
		Camera cam = camera;
		if (!cam)
		{
			return;
		}
		
		// A texture that exists but reports not created, meaning its contents were lost, forces a
		// rebuild even when the screen size is unchanged.
		bool createTarget=target && !target.IsCreated();
		
		int current_w = Screen.width;
		int current_h = Screen.height;
		
		if (!createTarget && Mathf.Abs (current_w - (int)m_screen_w) == 0 && Mathf.Abs (current_h - (int)m_screen_h) == 0)
			return;
		
		m_screen_w = current_w;
		m_screen_h = current_h;
		
		quality=p_quality;
		
		if (target)
		{
			Destroy(target);
			target = null;
		}
		
		if (aux != null)
		{
			Destroy(aux.gameObject);
			aux = null;
		}
		
		if (plane != null)
		{
			Destroy(plane.gameObject);
			plane = null;
		}
		
		int width = (int)(current_w*quality);
		int height = (int)(current_h*quality);
		
		// Tiny quality values are clamped so the texture stays at least 2x2; for example,
		// 1920x1080 at 0.5 gives 960x540.
		if (width<=2) width=2;
		if (height<=2) height=2;
		
		RenderTextureFormat format = RenderTextureFormat.Default;
		target = new RenderTexture(width, height, 24, format, RenderTextureReadWrite.Linear);
		
		target.name = cam.name + "RT";
		target.Create();
		
		cam.targetTexture = target;
		
		if (!aux)
		{
			aux = new GameObject(camera.name + "@Low").AddComponent<Camera>();
			// The helper sits far from the scene, and its near 0.1 and far 1.1 clip planes leave
			// only the quad, at distance 1, in view.
			aux.transform.localPosition = new Vector3(0, 10000, 0);
			aux.transform.localScale = Vector3.one;
			aux.transform.localRotation = Quaternion.identity;
			aux.nearClipPlane = 0.1f;
			aux.farClipPlane = 1.1f;
			aux.clearFlags = cam.clearFlags;
			aux.orthographic = true;
			aux.orthographicSize = 1f;
			aux.depth = camDepth;
		}
		
		if (!plane)
		{
			GameObject go = GameObject.CreatePrimitive(PrimitiveType.Quad);
			go.transform.parent = aux.transform;
			go.transform.localPosition = new Vector3(0, 0, 1);
			go.transform.localRotation = Quaternion.identity;
			plane = go.transform;
			MeshRenderer mr = go.GetComponent<MeshRenderer>();
			mr.sharedMaterial = (Material)Instantiate(mr.sharedMaterial);
			mr.sharedMaterial.name = "MaterialRT";
		}
		
		// Viewport x from -1 to 1 spans two view widths, so half that distance is one view width
		// in the quad's local units. With orthographicSize 1 the view height is 2, so at 16:9 the
		// scale becomes about (3.56, 2, 1) and the unit quad fills the screen.
		Vector3 v = new Vector3(-1f, 0f);
		v = aux.ViewportToWorldPoint(v);
		v = plane.InverseTransformPoint(v);
		float x0 = v.x;
		
		v = new Vector3(1f, 0f);
		v = aux.ViewportToWorldPoint(v);
		v = plane.InverseTransformPoint(v);
		float x1 = v.x;
		
		v = new Vector3(0f, 1f);
		v = aux.ViewportToWorldPoint(v);
		v = plane.InverseTransformPoint(v);
		float y0 = v.y;
		
		v = new Vector3(0f, -1f);
		v = aux.ViewportToWorldPoint(v);
		v = plane.InverseTransformPoint(v);
		float y1 = v.y;
		
		float x = Mathf.Abs(x1 - x0) * 0.5f;
		float y = Mathf.Abs(y1 - y0) * 0.5f;

		plane.localScale = new Vector3(x, y, 1f);
		
		Material r = plane.GetComponent<MeshRenderer>().sharedMaterial;
		r.mainTexture = target;
	}
	
	void Update()
	{
		Resize(quality);
	}
}
