/*
 * Destroys its own GameObject 0.3 seconds after Start, so the effect cleans itself up.
 */
using UnityEngine;
using System.Collections;

public class TouchEffectItem : MonoBehaviour {
	void Start () {
        StartCoroutine(DisableEffect());
	}
	
    IEnumerator DisableEffect() {
        yield return new WaitForSeconds(0.3f);
        Destroy(gameObject);
    }
}
