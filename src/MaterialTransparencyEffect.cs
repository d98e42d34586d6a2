using UnityEngine;

/// <summary>
/// Fades its own renderer and those on ChildObj through the _TintColor alpha.
/// </summary>
public class MaterialTransparencyEffect : MonoBehaviour
{
    public GameObject[] ChildObj;
    Shader mOriginalShader;

    Color mOriginalColor;

    float mCurrentTransparency = 0.3f;
    float mTargetTransparency;
    float mFallOff = 0.5f;

    bool mTransparencyFlag = true;
    Renderer[] mRenderers;

    /// <summary>
    /// set transparency setter. 
    /// </summary>
    /// <param name="flag"></param>
    public void SetTransparency(bool flag)
    {
        mTransparencyFlag = flag;
    }
    // Use this for initialization
    void Start()
    {
        // Slot 0 is this object's renderer; children fill slots 1 onward.
        mRenderers = new Renderer[1 + ChildObj.Length];
        mRenderers[0] = GetComponent<Renderer>();

        if (ChildObj != null)
        {
            for (int i = 0; i < ChildObj.Length; i++)
            {

                mRenderers[i + 1] = ChildObj[i].GetComponent<Renderer>();
            }
        }
        // Without a renderer on this object, nothing fades, whatever the children have.
        if (mRenderers[0] == null)
            return;
        for (int i = 0; i < mRenderers.Length; i++)
        {
            if (mRenderers[i] != null)
            {
                if (mRenderers[i].material != null)
                {
                    mOriginalShader = mRenderers[i].material.shader;        //store the original shader

                    // Materials without _TintColor get the desaturate shader. The stored colour
                    // and alpha come from the last renderer that has _TintColor.
                    if (mRenderers[i].material.HasProperty("_TintColor"))
                    {
                        mOriginalColor = mRenderers[i].material.GetColor("_TintColor");     //store the original color
                        mCurrentTransparency = mOriginalColor.a;     //get the transparency value
                    }
                    else
                    {
                        var actualMaterial = mRenderers[i].material;
                        if (actualMaterial != null)
                            actualMaterial.shader = Shader.Find("LORNETIA/Desaturate_Z");

                    }
                }
                else
                {
                    mCurrentTransparency = 1.0f;
                }
            }
        }

    }

    // Update is called once per frame
    void Update()
    {
        if (mRenderers[0] == null)
            return;
        // The fade step is scaled so a full fade takes mFallOff seconds: with a target of 0 and
        // mFallOff 0.5, alpha drops 2 per second.
        if (mTransparencyFlag)     //fade out
        {
            if (mCurrentTransparency > mTargetTransparency)
                mCurrentTransparency -= (1.0f - mTargetTransparency) * Time.deltaTime / mFallOff;      //the 1.0f - mTargetTransparency is the fall off recorded. if the opacity is lower, the fall off should be lower.
            else
                mCurrentTransparency = mTargetTransparency;
        }
        else    //fade in
        {
            mCurrentTransparency += (1.0f - mTargetTransparency) * Time.deltaTime / mFallOff;      //the 1.0f - mTargetTransparency is the fall off recorded. if the opacity is lower, the fall off should be lower.

            if (mCurrentTransparency > 1.0f)
                mCurrentTransparency = 1.0f;
        }

        for (int i = 0; i < mRenderers.Length; i++)
        {
            if (mRenderers[i] != null)
            {
                Color color = mRenderers[i].material.GetColor("_TintColor"); //apply it to the shader

                color.a = mCurrentTransparency;

                mRenderers[i].material.SetColor("_TintColor", color);       //set it to the shader
            }
        }
        // The flag is cleared each frame, so a fade-out lasts only while SetTransparency(true) is
        // called every frame; otherwise it fades back in.
        mTransparencyFlag = false;

    }

}
