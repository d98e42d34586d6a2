/*
 * Shows a section header by copying the data's section name into a Text.
 */
using UnityEngine;
using UnityEngine.UI;
public class MoveInfoSectionScript : MonoBehaviour
{
    [SerializeField]
    Text sectionName;
    public void Populate(MoveTileSection data)
    {
        sectionName.text = data.sectionName;
    }
}
