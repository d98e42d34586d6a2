using UnityEngine;

/// <summary>
/// Makes the button on its object ignore input while Lock is set (the tutorial uses it to hold back
/// the controls it is not pointing at): a Touchable lets touches through, and handlers that check
/// it do nothing. Removing the component gives the input back.
/// </summary>
public class IgnoreButtonInput : MonoBehaviour
{
	/// <summary>
	/// Set by default, so adding the component is enough to hold the input back.
	/// </summary>
	public bool Lock = true;
}
