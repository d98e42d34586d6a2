/*
 * Holds a label Text and an Image reference; Start and Update do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugInputStatus : MonoBehaviour
{
    public Text label;
    public Image sp;

	void Start ()
    {
	}

	void Update ()
    {
    }
}
