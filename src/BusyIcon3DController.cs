/*
 * Keeps a busy indicator alive across scene loads and drawn by a suitable camera. On start and
 * after each level load it looks for a camera that renders the "UI Particle" layer, then "UI",
 * sets the canvas's world camera to it, moves the object to that layer and shows the icon.
 */
using UnityEngine;


	public class BusyIcon3DController : Singleton<BusyIcon3DController> {
		public GameObject busyIconRoot;
		public GameObject spinningRoot;
		
		private Canvas canvas;
		private Camera targetCam;

		private void Start () {
			DontDestroyOnLoad(this.gameObject);
			RemapIconToCam();
		}
		
		public void EnableBusyIcon(bool e) {
			if (this.busyIconRoot != null) {
				this.busyIconRoot.SetActive(e);
			}
			if (this.spinningRoot != null) {
				this.spinningRoot.SetActive(e);
			}
		}

		private void OnLevelWasLoaded(int i) {
			RemapIconToCam();
		}

		/// <summary>
		/// "UI" is tried only while no camera has ever been stored. The object ends on whichever
		/// layer was looked up last, even when no camera matched, and targetCam then keeps its
		/// value from an earlier call.
		/// </summary>
		public void RemapIconToCam() {
			canvas = GetComponent<Canvas>();
			int layer = LayerMask.NameToLayer("UI Particle");
			Camera cam = FindCameraForLayer(layer);
			if (cam != null) {
				targetCam = cam;
			}

			if (targetCam == null) {
				layer = LayerMask.NameToLayer("UI");
				cam = FindCameraForLayer(layer);
			}

			if (cam != null) {
				targetCam = cam;
			}

			canvas.worldCamera = targetCam;
			gameObject.ChangeLayer(layer);
			EnableBusyIcon(true);
		}

		public static Camera FindCameraForLayer (int layer) 
		{
			var cams = Camera.FindObjectsOfType(typeof (Camera));
			return FindCameraForLayer(layer, cams);
		}

		/// <summary>
		/// Returns the first camera whose culling mask contains the layer's bit. For layer 5 the
		/// bit is 32, so a camera whose mask includes 32 matches and one with mask 0 never does.
		/// </summary>
		public static Camera FindCameraForLayer (int layer, Object[] cameras) 
		{
			if (cameras != null)
			{
				var layerValue = 1 << layer;
				for (int i = 0; i < cameras.Length; i++)
				{
					var cam = cameras[i] as Camera;
					if (cam != null && (cam.cullingMask & layerValue) == layerValue) 
					{
						return cam;
					}
				}
			}
			return null;
		}
	}
