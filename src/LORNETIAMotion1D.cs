/*
 * Base component for one-dimensional motion: position is 0 and Reset does nothing unless
 * overridden.
 */
using UnityEngine;

public class LORNETIAMotion1D : MonoBehaviour
{
    public virtual float GetPosition()
    {
        return 0f;
    }

    public virtual void Reset() { }
}
