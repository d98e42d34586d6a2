using UnityEngine;

public class FX_ColorAnimation : MonoBehaviour {

  private Renderer rend;
  public Color startColor ;
  public Color endColor ;
  // Use this for initialization
  void Start () {
    rend = GetComponent<Renderer> ();
  }
  
  // Update is called once per frame
  void Update () {
    // t runs 0 to 1 and back over 2 seconds.
    float t = Mathf.PingPong (Time.time, 1.0f) / 1.0f;
    // rend.material makes a per-renderer copy. The shader needs a _TintColor property.
    rend.material.SetColor ("_TintColor", Color.Lerp (startColor, endColor, t));
  }
}
