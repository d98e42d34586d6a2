/*
 * Schedules obj (this object when unset) for destruction after timer seconds. It first adds a
 * VFX_ParticleCleanup component to every child particle system, inactive ones included. When this
 * object is destroyed, it destroys its renderer's material instances.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class FX_Destroy : MonoBehaviour {
  public GameObject obj;
  public float timer;
  List<ParticleSystem> pSystems = new List<ParticleSystem>();
  void Start()
  {
    if(obj == null)
      obj = gameObject;
    ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>(true);
    pSystems = particles.ToList();
    foreach (var pparticles in pSystems)
    {
      pparticles.gameObject.AddComponent<VFX_ParticleCleanup>();
    }

    // The delayed Destroy returns at once; a timer of 0 still waits until the end of the current
    // frame.
    Destroy(obj, timer);
  }

  void OnDestroy() {
    Renderer rend = this.GetComponent<Renderer>();
    if(rend != null && rend.materials != null) {
      foreach(Material m in rend.materials) {
        DestroyImmediate(m);
      }
    }
  }
}
