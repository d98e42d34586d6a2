using System;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class SSPreviewPanel
{
    /// <summary>
    /// This is the SpawnPoint we need for the specific render texture.
    /// </summary>
    public GameObject spawn_point;

    /// <summary>
    /// The camera we want to activate.
    /// </summary>
    public GameObject panel_camera;

    /// <summary>
    /// The texture object.
    /// </summary>
    public GameObject texture_object;

    /// <summary>
    /// The character texture image.
    /// </summary>
    public UnityEngine.UI.Image character_texture;

    /// <summary>
    /// The activegroup that we want to show. This is the description.
    /// </summary>
    public GameObject actor_group;

    public LORNETIAText sales_text_1;
    public LORNETIAText sales_text_2;
    public LORNETIAText sales_text_3;

    public LORNETIAText ss_name;

    public LORNETIAText ss_nickname;

    public LORNETIAText ss_talent;

    public GameObject[] ss_stars;

    public Image[] ss_class_colored_sprites;

    public void DisplayStars(bool flag, int count = -1, Sprite star_image = null)
    {
        // A negative count means every star. Example: with 5 stars, count -1 gives 5, count 3
        // gives 3.
        int length = count >= 0 ? count : ss_stars.Length;

        // A count above the array size is clamped to it, so 9 with 5 stars touches 5.
        if(length > ss_stars.Length)
        {
            length = ss_stars.Length;
        }

        // Only the first length stars change. The rest keep their state, so hiding 2 of 5 leaves
        // the others as they were.
        for (int i = 0; i < length; ++i)
        {
            ss_stars[i].SetActive(flag);

            // A sprite is applied only when showing. Hiding keeps the current sprites.
            if (flag && star_image != null)
            {
                Image image = ss_stars[i].GetComponent<Image>();
                if(image != null)
                {
                    image.sprite = star_image;
                }
            }
        }
    }
}
