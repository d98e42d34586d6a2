/*
 * Holds a reference to a hero portrait script and has no behaviour of its own.
 */
using UnityEngine;

public class PartnerAbilityIcon : MonoBehaviour
{
    public HeroPortraitScript heroPortraitScript;
}
