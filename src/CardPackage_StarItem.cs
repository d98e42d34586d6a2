/*
 * Holds a star's effect objects; PlayStarRevealEffect activates the reveal effect and plays its
 * ParticleSystem.
 */
using UnityEngine;

public class CardPackage_StarItem : MonoBehaviour {

	[SerializeField]
	public GameObject StarEffectContainer;
	[SerializeField]
	public GameObject StarRevealEffect { get; set; }

	public void PlayStarRevealEffect() {

		StarRevealEffect.SetActive (true);
		StarRevealEffect.GetComponent<ParticleSystem> ().Play ();
	}
}
