using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the damage text and its outline, filled from children when not assigned.
/// </summary>
public class GemDamageIndicator : MonoBehaviour {
    public Text label;                      // Damage Text
    public Outline outline;                 // Outline for the damage text.

	// Use this for initialization
	void Start () {
        // Lookup happens only in play mode, so edit-mode runs keep unassigned fields empty.
        if( Application.isPlaying && label == null )
        {
            label = gameObject.GetComponentInChildren( typeof( Text ) ) as Text;
        }

        if(Application.isPlaying && outline == null )
        {
            outline = gameObject.GetComponentInChildren( typeof( Outline ) ) as Outline;
        }
	}
}
