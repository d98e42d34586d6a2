/*
 * Frees per-object material copies when a hierarchy is destroyed. On Start, the root instance adds
 * a non-root copy of itself to every Renderer and ParticleSystem object below it, inactive ones
 * included. Each copy destroys its own renderer's materials in OnDestroy.
 */
using UnityEngine;

public class AutoReleaseMaterial:MonoBehaviour {

  [System.NonSerialized]
  public bool IsRoot = true;

  // Use this for initialization
  void Start () {
    if(IsRoot) {
      Renderer[] rs = this.GetComponentsInChildren<Renderer>(true);
      foreach(var r in rs) {
        // GetComponentsInChildren also returns this object, so a renderer here gets a second,
        // non-root copy. IsRoot is false before that copy's Start runs, so the copies never add
        // further copies.
        var a = r.gameObject.AddComponent<AutoReleaseMaterial>();
        a.IsRoot = false;
      }


      // make sure all particlesystems have it too
      ParticleSystem[] pss = this.GetComponentsInChildren<ParticleSystem>(true);
      foreach(var ps in pss) {
        var a = ps.gameObject.AddComponent<AutoReleaseMaterial>();
        a.IsRoot = false;
      }
    }
  }

  void OnDestroy() {
    Renderer rend = this.GetComponent<Renderer>();
    if(rend != null && rend.materials != null) {
      foreach(Material m in rend.materials) {
        // Reading renderer.materials yields this renderer's own material instances, and destroying
        // them releases them with the object.
        DestroyImmediate(m);
      }
    }
  }

}
