using UnityEngine;

public class StagePropScript : MonoBehaviour
{
    /// <summary>
    /// Holds the renderer used for the stage prop's logo.
    /// </summary>
    public MeshRenderer LogoRender;
    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}	
}
