/*
 * Plays an unlock presentation for one or more skins in turn and then closes itself. PushRoutine
 * builds a SerialCommand in which each skin ID loads its icon, plays the start tween, pauses,
 * plays the end tween and records the unlock; a final command calls Back. After a short delay the
 * sequence starts, together with the unlock sound, a delayed firework and a shrink of any open
 * SkinModalController. OnClickContinue skips the sequence to its end.
 */
using System.Collections;
using System.Collections.Generic;
using Commands;
using UnityEngine;
using UnityEngine.UI;

public class SkinUnlockPresentationController : UIScreen 
{
  [SerializeField]
  private Image skinIcon;

  [SerializeField]
  private GameObject FireworkBurst;

  [SerializeField]
  private UITweenController startUnlockTween;

  [SerializeField]
  private UITweenController endUnlockTween;

  [SerializeField]
  private float pauseDuration = 1f;

  /// <summary>
  /// Key for the array of skin IDs; the auto flag is read under the literal key "isAuto".
  /// </summary>
  public const string KEY_SKIN_IDS = "skinIDs";

  public AudioClip UnlockSFX;

  /// <summary>
  /// Built in PushRoutine, so OnClickContinue depends on PushRoutine having run first.
  /// </summary>
  private SerialCommand sequence;


  public override void Setup()
  {
  }

  public override IEnumerator PushRoutine(ScreenInfo info)
  {
    var skinIDs = info.Get<string[]>(KEY_SKIN_IDS);
    var isAuto = info.Get<bool>("isAuto");

    List<Command> commands = new List<Command>();

    // Each ID adds five commands, so two IDs plus Back give eleven; an empty array leaves only
    // Back, and the screen closes right after the start delay.
    foreach (var skinID in skinIDs)
    {
      // Load sprite
      commands.Add(new CoroutineCommand(() => LoadSkinIcon(skinID)));

      // Start sequence
      commands.Add(new UITweenCommand(startUnlockTween));

      // Pause
      commands.Add(new CoroutineCommand(() => WaitForPause()));

      // End sequence
      commands.Add(new UITweenCommand(endUnlockTween));

      commands.Add(new ActionCommand(() =>
        {
          UnlockSkin(skinID);
        }));
    }

    commands.Add(new ActionCommand(() =>
      {
        Back();
      }));

    sequence = new SerialCommand(commands.ToArray());
    float delay = 0.1f;
    // Auto-triggered presentations wait 0.3 s before starting instead of 0.1 s.
    if (isAuto)
    {
      delay = 0.3f;
    }
    // The sequence runs on its own coroutine, so PushRoutine does not wait for the presentation to
    // finish.
    StartCoroutine(StartSequence(delay, sequence));


    return base.PushRoutine(info);
  }

  private IEnumerator StartSequence(float startDelay, SerialCommand sequence)
  {
    yield return new WaitForSeconds(startDelay);

    sequence.Start();// start skin tween
    // The firework fires 0.95 s after the sequence starts, on its own timer, and the sound plays
    // once even when several skins are shown.
    StartCoroutine(FireworkBurstAfterDelay(0.95f));
    Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(UnlockSFX, false);

    // Hide skin modal
    if (Singleton<UIManager>.Instance.GetScreen<SkinModalController>() != null)
    {
      Singleton<UIManager>.Instance.GetScreen<SkinModalController>().PlayShrinkFrameTween();
    }
  }

  private IEnumerator WaitForPause()
  {
    yield return new WaitForSeconds(pauseDuration);
  }

  private IEnumerator LoadSkinIcon(string skinID)
  {
    var skin = SkinDataManager.Instance.GetData(skinID);
    var skinVisual = skin.SkinVisual;

    var isLoading = true;
    // The completion callback clears isLoading; the loop below yields one frame at a time until
    // then, so the start tween never begins before the icon is in place.
    LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(skinVisual.SkinIcon, skinIcon, null, (textureName, loadedTexture, callbackParam) =>
      {
        isLoading = false;
      }, false, true, null, true);

    // Wait for the load
    while (isLoading)
    {
      yield return null;
    }
  }

  private void UnlockSkin(string skinID)
  {
    // The presentation is recorded as played for this skin whether or not the skin also leaves the
    // stack below.
    NewSkinsStackManager.Instance.SetUnlockPresentationPlayed(skinID);

    var skin = SkinDataManager.Instance.GetData(skinID);
    // Finds the owned wrestler whose group ID matches the skin's; null if the player owns none.
    var wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Find(m => m.Form.SSGroup.ID == skin.SSGroupID);

    // Only remove from the stack if user has also equip this skin, otherwise keep waiting for him to equip stuff
    if (wrestler != null && wrestler.EquipedSkinVisual == skin.SkinVisual)
    {
      NewSkinsStackManager.Instance.Remove(skinID);
    }
  }

  public void OnClickContinue()
  {
    sequence.SkipToEnd();
  }

  public IEnumerator FireworkBurstAfterDelay(float delay)
  {
    yield return new WaitForSeconds(delay);
    if (FireworkBurst != null)
    {
      FireworkBurst.SetActive(true);
    }
  }
}
