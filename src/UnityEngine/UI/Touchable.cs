/*
 * Catches UI raycasts without drawing anything, reporting a hit unless an IgnoreButtonInput on the
 * same object has Lock set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public class Touchable : Graphic
    {
        public override bool Raycast(Vector2 sp, Camera eventCamera)
        {
            IgnoreButtonInput scripts = gameObject.GetComponent<IgnoreButtonInput>();
            if (scripts != null && scripts.Lock)
            {
                return false;
            }
            return true;
        }
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Emptying the mesh keeps the graphic invisible.
            vh.Clear();
        }
    }
}
