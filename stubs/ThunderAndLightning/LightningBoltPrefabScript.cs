// Plain stand-in for Digital Ruby's Thunder & Lightning bolt prefab script: keeps its tint colour, draws nothing.
using System;
using UnityEngine;

namespace DigitalRuby.ThunderAndLightning
{
    public class LightningBoltPrefabScript : MonoBehaviour
    {
        public Color LightningTintColor = Color.white;
    }
}
