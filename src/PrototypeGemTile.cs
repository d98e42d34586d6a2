using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds one board cell's grid position and gem type, which the board sets in Init.
/// </summary>
public class PrototypeGemTile : MonoBehaviour
{
    public int row, col;
    public ProtoGemEnum GemType;
    public Sprite ImageSprite;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
