/*
 * Deactivates its own GameObject on Awake, so the menu starts hidden.
 */
using UnityEngine;

public class DebugMenuController : MonoBehaviour
{
    void Awake()
    {
        gameObject.SetActive(false);
    }
}
