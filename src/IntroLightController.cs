/*
 * Singleton that prepares a wrestler's intro prop. It walks every transform under the unit's
 * IntroPropObj, inactive ones included, tints materials whose name contains "Arena_Intro" with
 * introProp_Color, and deactivates objects whose name contains any entry of introObjToHide_Name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class IntroLightController : Singleton<IntroLightController>
{
    //Array of Prop Objects 
    public List<string> introObjToHide_Name;    

    //Light Control
    public Color introProp_Color;
    Material introPropMat;

    /// <summary>
    /// Looks the Animator up on every call and returns null if the object has none.
    /// </summary>
    public Animator light_animator()
    {
        return gameObject.GetComponent<Animator>();
    }

    public void WrestlerIntroLightControl( IntroWrestlerUnit unit )
    {
        GameObject introPropParent_Obj = unit.IntroPropObj;

        if (introPropParent_Obj != null)
        {
            //Get Every Prop Sub Objects
            Transform[] parent_transforms = introPropParent_Obj.GetComponentsInChildren<Transform>(true);
            foreach (Transform propTrans in parent_transforms)
            {
                if (propTrans != null)
                {
                    Renderer propRenderer = propTrans.GetComponent<Renderer>();

                    //Send Light Color To Material
                    if (propRenderer != null)
                    {
                        // Renderer.material yields this renderer's own instance, so only this prop
                        // is tinted; instance names get a suffix, which Contains tolerates.
                        if (propRenderer.material.name.Contains("Arena_Intro"))
                        {
                            Material propMat = propRenderer.material;
                            propMat.SetColor("_TintColor", introProp_Color);
                        }
                    }

                    //Hide WrestlerIntro Prop
                    if (introObjToHide_Name != null)
                    {
                        for (int i = 0; i < introObjToHide_Name.Count; i++)
                        {
                            string objName = introObjToHide_Name[i];

                            // Substring match, so an entry "Rope" would hide both "Rope_L" and
                            // "Rope_R"; null entries are skipped.
                            if (objName != null && propTrans.name.Contains(objName))
                            {
                                propTrans.gameObject.SetActive(false);
                            }
                        }
                    }
                }
            }
        }
    }
}
