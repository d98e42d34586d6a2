/*
 * Drives one big reward container in the gacha reveal. Populate resets the container, gives its
 * renderers the reward's texture, builds the reward tile and sets up the stars. ShowStarSequence
 * then stamps each earned star from the highest index down. Stamping the last one, index 0,
 * shatters the container to reveal the tile. mTileObj and mShatterObj hold the spawned objects
 * between these calls so that ResetContainer can remove them.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;

public class GachaTrayBigContainerScript : MonoBehaviour
{
    public RewardEntry Entry;

    public GameObject RarityStarParent;
    public GameObject[] RarityStars;
    public float StarStampInterval = 0.7f;
    public float LightBeamAngleIncrement = 20;

    public UITweenController[] RarityTweens;

    public GameObject BigContainerObject;

    public Transform BulletStampSpawnPoint;
    public GameObject BulletStampVFX;

    public GameObject GachaContainerShatterPrefab;
    public GameObject NotNewVFXPrefab;

    public AudioClip GachaStampSound;
    public AudioClip GachaShatterSound;
    public AudioClip GachaNotNewSound;

    GameObject mTileObj = null;
    int mCurrentRarityIdx;
    GameObject mShatterObj = null;

    public int Slot;

    public void Populate(RewardEntry entry, bool populateRevealTile = true, bool populateStar = true)
    {
        Entry = entry;

        // Resetting first makes a reused container drop the previous tile and shatter object
        // before the new reward is applied.
        ResetContainer();

        Texture textureUsed = Singleton<SharedSpritesHolder>.Instance.GetBigContainerPrefabTexture(entry);
        // Passing true includes inactive children, so hidden parts also get the texture and show
        // it once they are enabled.
        var renderers = GetComponentsInChildren<Renderer>(true);
        foreach (var renderer in renderers)
        {
            renderer.material.SetTexture("_MainTex", textureUsed);
        }

        if (populateRevealTile)
            PopulateGachaRevealTile(entry);

        if (populateStar)
            ShowStars();
    }

    public void PopulateGachaRevealTile(RewardEntry entry, bool showCurrencyAmount = true)
    {
        var mode = showCurrencyAmount ? CurrencyTileScript.TileMode.Normal : CurrencyTileScript.TileMode.NoAmount;
        mTileObj = Singleton<ItemManager>.Instance.PopulateItemPanel(gameObject, entry, PosterTileMode.DisplayOnly, mode);
        mTileObj.ChangeLayer(gameObject.layer);

        // Token and currency tiles are shrunk to 0.4 scale, while other reward tiles keep the
        // scale the item manager gave them.
        if (entry.ItemRewarded != null)
        {
            if (entry.ItemRewarded.Token != null || entry.ItemRewarded.Currency != null)
            {
                mTileObj.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
            }
        }
    }

    public void ShowStars()
    {
        Sprite starSprite = Singleton<SharedSpritesHolder>.Instance.NoTierRarityStarSprite;
        if (Entry.ItemRewarded.Poster != null && Entry.ItemRewarded.Poster.WrestlerToRecruit != null)
        {
            starSprite = Singleton<SharedSpritesHolder>.Instance.GetRarityStarSprite(Entry.ItemRewarded.Poster.WrestlerToRecruit.Tier);
        }

        for (int i = 0; i < RarityStars.Length; i++)
        {
            if (RarityStars[i] != null)
            {
                // Rarity counts the earned stars: with Rarity 3, stars 0, 1 and 2 are active and
                // the rest are hidden. Every star, shown or not, gets the tier sprite, or the
                // no-tier sprite when the reward recruits no wrestler.
                RarityStars[i].SetActive(Entry.ItemRewarded.Rarity > i);
                var images = RarityStars[i].GetComponentsInChildren<Image>(true);
                foreach (var image in images)
                {
                    image.sprite = starSprite;
                }
            }
        }
    }

    public IEnumerator ShowStarSequence()
    {
        RarityStarParent.SetActive(true);
        // The walk goes from the highest star index down, so star 0 is stamped last and its stamp
        // shatters the container. With Rarity 0 no star is active, so this sequence neither waits
        // nor shatters.
        for (var i = RarityStars.Length - 1; i >= 0; --i)
        {
            bool starActive = Entry.ItemRewarded.Rarity > i;

            if (starActive)
            {
                yield return new WaitForSeconds(StarStampInterval);
                // StampStarVFXSequence reads this field instead of taking a parameter. Each stamp
                // waits for its tween to finish before the next star starts.
                mCurrentRarityIdx = i;
                RarityTweens[i].Play();
                while (RarityTweens[i].AnyTweenPlaying())
                {
                    yield return null;
                }

                yield return StartCoroutine(StampStarVFXSequence());
            }
        }
    }

    public IEnumerator ShowShatter()
    {
        RevealContent();
        // The shatter object is spawned as a sibling under the parent and given the container's
        // texture, so its pieces match the container that RevealContent just hid.
        mShatterObj = transform.parent.InstantiateAsChild(GachaContainerShatterPrefab);
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(GachaShatterSound);

        var renderers = mShatterObj.GetComponentsInChildren<Renderer>();
        foreach (var renderer in renderers)
        {
            renderer.material.SetTexture("_MainTex", Singleton<SharedSpritesHolder>.Instance.GetBigContainerPrefabTexture(Entry));
        }

        mShatterObj.transform.AddLocalPositionZ(-10);

        // Stamp effects left from earlier stars are cleared once the container breaks.
        BulletStampSpawnPoint.DestroyAllChildren();

        var anim = mShatterObj.GetComponentInChildren<Animation>();
        // The shatter object is kept until its animation stops and is then destroyed.
        // ResetContainer also destroys it if a reset comes first.
        while (anim.isPlaying)
        {
            yield return null;
        }

        Destroy(mShatterObj);
    }

    IEnumerator StampStarVFXSequence()
    {
        iTween.ShakePosition(gameObject, Vector3.one * 0.05f, 0.1f);

        // Index 0 is the final star in ShowStarSequence's descending walk, so it breaks the
        // container instead of stamping a beam.
        if (mCurrentRarityIdx != 0)
        {
            GameObject vfx = BulletStampSpawnPoint.InstantiateAsChild(BulletStampVFX);
            Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(GachaStampSound);

            GameObject beams = vfx.FindInChildren("RarityStarLightBeam");
            if (beams != null)
            {
                RectTransform beamTransform = beams.GetComponent<RectTransform>();

                // adjust the beams so it's looking at the star
                int rotationCount = (mCurrentRarityIdx + 1) / 2;
                // Beams alternate sides and widen by one increment every two stars. With the
                // default of 20, index 1 gives -20, index 2 gives 20, index 3 gives -40 and index
                // 4 gives 40.
                bool leanToRight = (mCurrentRarityIdx + 1) % 2 == 1;
                float angle = LightBeamAngleIncrement * rotationCount;
                if (!leanToRight) angle *= -1.0f;
                beamTransform.Rotate(0, 0, angle);
            }

            vfx.ChangeLayer(BulletStampSpawnPoint.gameObject.layer);
            // The effect is parented to the spawn point but placed at the star's world position.
            vfx.transform.position = RarityStars[mCurrentRarityIdx].transform.position;
        }
        else
        {
            yield return StartCoroutine(ShowShatter());

            // During the first-time tutorial, a reveal reaching this point advances the tutorial
            // to its gacha-recruited state unless that block is already complete.
            if (!Singleton<TutorialController>.Instance.IsFTUEComplete() &&
                !Singleton<TutorialController>.Instance.IsBlockComplete("Backstage3_r6"))
            {
                Singleton<TutorialController>.Instance.AdvanceToState("Backstage3_QuestGachaRecruited");
            }
        }
    }

    public void RevealContent(bool onGrid = true)
    {
        BigContainerObject.SetActive(false);
        RarityStarParent.SetActive(false);
    }

    public void PlayNotNewVFX()
    {
        // This effect is spawned under the parent, like the shatter object, but is not tracked, so
        // ResetContainer does not remove it.
        transform.parent.InstantiateAsChild(NotNewVFXPrefab);
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(GachaNotNewSound);
    }

    public void ResetContainer()
    {
        // remove reveal vfx
        Destroy(mTileObj);

        if (mShatterObj != null)
        {
            Destroy(mShatterObj);
        }

        BigContainerObject.SetActive(true);

        foreach (var star in RarityStars)
        {
            if (star != null)
            {
                // Stars are made transparent here. ShowStars sets only their active state and
                // sprite, not their alpha.
                star.GetComponent<Image>().SetAlpha(0);
            }
        }
    }

    public void PlaySkinDuplicateTween()
    {
        // Non-skin rewards return here. For skin rewards, the tile built by
        // PopulateGachaRevealTile must carry a SkinTileScript.
        if (Entry.ItemRewarded.Skin == null)
        {
            return;
        }

        var tile = mTileObj.GetComponent<SkinTileScript>();
        tile.PlayDuplicateTweens();
    }

    public void PlaySkinFlipOverTween()
    {
        if (Entry.ItemRewarded.Skin == null)
        {
            return;
        }

        var tile = mTileObj.GetComponent<SkinTileScript>();
        tile.PlayDuplicateFlipOverTweens();
    }
}
