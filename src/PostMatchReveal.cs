/*
 * Base for each post-match reveal section: Create builds that section's command sequence from the
 * controller.
 */
using UnityEngine;

public abstract class PostMatchReveal : MonoBehaviour {
	public abstract PostMatchRevealCommand Create (PostMatchController_r16 controller);
}
