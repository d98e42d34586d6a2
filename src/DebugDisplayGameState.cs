using UnityEngine;
using UnityEngine.UI;

public class DebugDisplayGameState : MonoBehaviour
{
    [SerializeField]
    public Text DisplayTitle;
    [SerializeField]
    public Text DisplayValue;

    /// <summary>
    /// Unity stores enum fields by integer value, so renumbering these changes saved selections.
    /// </summary>
    public enum DisplayToggle
    {
        GameState      = 0,
        PuzzleState = 1,
        GameNoticeState = 2,
        BottomMenu = 3
    };

    public DisplayToggle DisplayMode;

	// Use this for initialization
	void Start ()
    {
	}
	// Update is called once per frame
	void Update ()
    {
    }
}
