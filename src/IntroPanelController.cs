/*
 * Runs the pre-match wrestler intro: picks a tween unit for the current match type, fills its name
 * plates, then plays its tween sets one after another while the wrestler intro controller plays
 * each fighter's entrance animation. The coroutine counts the tweens and animations it starts and
 * waits until callbacks bring both counts back to zero before moving on. A VS tween separates
 * consecutive sets, and the hide tween ends the sequence. A tap can skip the intro, low-end
 * devices skip it entirely, and survival matches also force the end callback after a fixed delay.
 * The end callback tears down the intro cameras, render targets and both loader-held controllers.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class IntroPanelController : MonoBehaviour
{
    public IntroTweenUnit SingleMatchUnit;
    public IntroTweenUnit TagMatchUnit;
    public IntroTweenUnit TripleThreatUnit;
    public IntroTweenUnit FatalFourwayUnit;
    public IntroTweenUnit SixMenTagMatchUnit;
    public IntroTweenUnit SurvivalMatchUnit;
    public UITweenController VSTween;

    /// <summary>
    /// Delay in seconds between starting one slot of a tween set and the next, which staggers
    /// fighters within a set.
    /// </summary>
    public float ForceIntervalFigherTweens = 0.2f;
    public RawImage[] RenderTargets;
    public UITweenController lowrezHideBackgroundTween;

    /// <summary>
    /// Called once when name plates are ready (or at once on low-end devices), then cleared so it
    /// cannot fire twice.
    /// </summary>
    EventDelegate.Callback mLoadDoneCallback;
    /// <summary>
    /// Called once from CallbackAfterEntrance when the hide tween finishes, then cleared.
    /// </summary>
    EventDelegate.Callback mSequenceDoneCallback;

    /// <summary>
    /// When set, tag-team matches use IntroSequenceTag; Update reads the same flag to know which
    /// coroutine to stop.
    /// </summary>
    public bool EnableJointTagIntro;

    public IntroWrestlerColor[] wrestler_color_list;

    /// <summary>
    /// The first callback fires when the intro has fully ended, and the second fires when loading
    /// is done. Both coroutines are started by name because Update stops them by name, and Unity's
    /// StopCoroutine(string) only stops coroutines that were started with a string.
    /// </summary>
    public void PlayWrestlerEntranceSequence(EventDelegate.Callback callback, EventDelegate.Callback callback2)
    {
        mSequenceDoneCallback = callback;
        mLoadDoneCallback = callback2;

        // On low-end devices no sequence is played and mCurrentSeq stays null, so the tap-to-skip
        // check in Update never fires.
        if (KFFLODManager.IsLowEndDevice())
        {
            if (mLoadDoneCallback != null)
            {
                mLoadDoneCallback.Invoke();
                mLoadDoneCallback = null;
            }
            lowrezHideBackgroundTween.PlayWithCallback(CallbackAfterEntrance, true);
            mIntroCompleted = true;
            CallImmediatelyAfterIntro();
        }
        else if (EnableJointTagIntro &&
            Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.MatchType == SpecialMatchType.TagTeam)
            StartCoroutine("IntroSequenceTag");
        else
            StartCoroutine("IntroSequence");
    }


    /// <summary>
    /// Number of show tweens in the current set that have not yet reported back through
    /// SetCurrentTweenDone.
    /// </summary>
    int mActiveTweenCount;
    /// <summary>
    /// Number of entrance animations in the current set still running; decremented only when
    /// SetCurrentAnimationDone is called from outside.
    /// </summary>
    int mActiveAnimCount;
    bool mVSTweenDone;

    /// <summary>
    /// Pause in seconds after the last tween set before the hide tween starts.
    /// </summary>
    public float ForceInterval;

    bool mIntroCompleted = false;

    /// <summary>
    /// Set by SetupNamePlates; Update treats a non-null value as the sign that a skippable sequence
    /// is running.
    /// </summary>
    IntroTweenUnit mCurrentSeq;
    public AudioClip CrowdStartSound;

    IEnumerator IntroSequence()
    {
        mIntroCompleted = false;

        Singleton<BattleWrestlerIntroLoader>.Instance.GetController().Init();
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(CrowdStartSound, false);

        // Waits five frames after Init before the name plates are set up and the load callback
        // fires.
        for (int i = 0; i < 5; i++)
            yield return 0;

        SetupNamePlates();
        // Starts true so the first set is not held up waiting for a VS tween that was never
        // played.
        mVSTweenDone = true;
        if (mLoadDoneCallback != null)
        {
            mLoadDoneCallback.Invoke();
            mLoadDoneCallback = null;
        }


        for (int i = 0; i < mCurrentSeq.TweenSets.Length; i++)
        {
            var currentTweens = mCurrentSeq.TweenSets[i].ShowTweens;

            // Counters are reset per set, so a callback arriving late from an earlier set would
            // reduce the new set's count.
            mActiveTweenCount = 0;
            mActiveAnimCount = 0;

            for (int j = 0; j < currentTweens.Length; j++)
            {
                var tweenUnit = currentTweens[j];
                if (tweenUnit != null)
                {
                    mActiveTweenCount++;
                    tweenUnit.PlayWithCallback(SetCurrentTweenDone);

                }

                // Slots are mapped onto AllPlayers set by set. For example, with two slots per
                // set, set 1 slot 0 gives index 2. A set's slot count times its position must stay
                // within AllPlayers.
                int index = j + (currentTweens.Length * i);

                PlayerState foundPlayer = Singleton<WPGame>.Instance.AllPlayers[index];

                if (foundPlayer != null)
                {
                    mActiveAnimCount++;
                    Singleton<BattleWrestlerIntroLoader>.Instance.GetController().PlayWrestlerAnims(foundPlayer.Wrestler.Form.IntroP1Trigger, foundPlayer, index);
                }



                yield return new WaitForSeconds(ForceIntervalFigherTweens);
            }

            // The set is finished only when every started tween and animation has reported back;
            // if a callback never arrives, the coroutine waits here forever.
            while (mActiveTweenCount != 0 || mActiveAnimCount != 0)
                yield return null;

            // A VS tween plays only between sets, taken from VSTweens at the index of the set just
            // finished, so VSTweens needs one fewer entry than TweenSets.
            if (i < mCurrentSeq.TweenSets.Length - 1)
            {
                mVSTweenDone = false;
                mCurrentSeq.VSTweens[i].PlayWithCallback(SetVSTweenDone);
            }

            // After the last set no VS tween is started, so this wait relies on mVSTweenDone still
            // being true from the set before, or from its start value.
            while (!mVSTweenDone)
                yield return null;
        }

        yield return new WaitForSeconds(ForceInterval);

        // The hide tween's completion drives CallbackAfterEntrance; HideTween2 plays alongside it
        // with no callback.
        mCurrentSeq.HideTween.PlayWithCallback(CallbackAfterEntrance);
        if (mCurrentSeq.HideTween2 != null)
            mCurrentSeq.HideTween2.Play();

        mIntroCompleted = true;
        CallImmediatelyAfterIntro();
    }

    /// <summary>
    /// Returns the color of the first entry whose color_type matches, or cyan if none does,
    /// including when the list is empty.
    /// </summary>
    public Color SetupNamePlateColor(string color_type)
    {
        for (int i = 0; i < wrestler_color_list.Length; i++)
        {
            if (color_type == wrestler_color_list[i].color_type)
                return wrestler_color_list[i].color_value;
        }
        return Color.cyan;
    }

    /// <summary>
    /// Only acts in tag-team matches. A non-empty name for team 0 or 1 is written to that team's
    /// special-name label and marks the team linked; any other team index is ignored.
    /// SetupNamePlates later reads isLinked to swap the Linked and Unlinked objects, so this must
    /// be called before it.
    /// </summary>
    public void SetupSpecialNamePlates(string special_name, int team_index)
    {
        SpecialMatchType matchType = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.MatchType;

        if (matchType != SpecialMatchType.TagTeam)
        {
            return;
        }

        var tempU = GetTweenUnit(matchType);

        if (team_index == 0 && special_name != string.Empty)
        {
            tempU.Team_1.Special_Name.text = special_name;
            tempU.Team_1.isLinked = true;
        }
        else if (team_index == 1 && special_name != string.Empty)
        {
            tempU.Team_2.Special_Name.text = special_name;
            tempU.Team_2.isLinked = true;
        }
    }

    public void SetupNamePlates()
    {
        SpecialMatchType matchType = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.MatchType;

        // GetTweenUnit returns the survival unit in survival matches, so even there the tag-team
        // branch below runs on that unit.
        mCurrentSeq = GetTweenUnit(matchType);

        if (mCurrentSeq == null)
        {
            return;
        }

        // Tag teams fill two plates per side from UserPlayers[0..1] and OpponentPlayers[0..1].
        // Every widget is null-checked so a unit may leave any of them out. Title and glow colors
        // come from the first innate card's gem color.
        if (matchType == SpecialMatchType.TagTeam)
        {
            if (mCurrentSeq.Team_1.P1_Name != null)
                mCurrentSeq.Team_1.P1_Name.text = Singleton<WPGame>.Instance.UserPlayers[0].Wrestler.Form.Name;

            if (mCurrentSeq.Team_1.P1_Title != null)
            {
                mCurrentSeq.Team_1.P1_Title.text = Singleton<WPGame>.Instance.UserPlayers[0].Wrestler.Form.Title;
                mCurrentSeq.Team_1.P1_Title.color = Singleton<WPGame>.Instance.UserPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();
            }

            if (mCurrentSeq.Team_1.P2_Name != null)
                mCurrentSeq.Team_1.P2_Name.text = Singleton<WPGame>.Instance.UserPlayers[1].Wrestler.Form.Name;

            if (mCurrentSeq.Team_1.P2_Title != null)
            {
                mCurrentSeq.Team_1.P2_Title.text = Singleton<WPGame>.Instance.UserPlayers[1].Wrestler.Form.Title;
                mCurrentSeq.Team_1.P2_Title.color = Singleton<WPGame>.Instance.UserPlayers[1].Wrestler.Form.InnateCards[0].GetGemColorForText();
            }

            if (mCurrentSeq.Team_1.P1_GlowA != null)
                mCurrentSeq.Team_1.P1_GlowA.color = Singleton<WPGame>.Instance.UserPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();
            if (mCurrentSeq.Team_1.P1_GlowB != null)
                mCurrentSeq.Team_1.P1_GlowB.color = Singleton<WPGame>.Instance.UserPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();

            if (mCurrentSeq.Team_1.P2_GlowA != null)
                mCurrentSeq.Team_1.P2_GlowA.color = Singleton<WPGame>.Instance.UserPlayers[1].Wrestler.Form.InnateCards[0].GetGemColorForText();
            if (mCurrentSeq.Team_1.P2_GlowB != null)
                mCurrentSeq.Team_1.P2_GlowB.color = Singleton<WPGame>.Instance.UserPlayers[1].Wrestler.Form.InnateCards[0].GetGemColorForText();

            if (mCurrentSeq.Team_2.P1_Name != null)
                mCurrentSeq.Team_2.P1_Name.text = Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler.Form.Name;

            if (mCurrentSeq.Team_2.P1_Title != null)
            {
                mCurrentSeq.Team_2.P1_Title.text = Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler.Form.Title;
                mCurrentSeq.Team_2.P1_Title.color = Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();
            }

            if (mCurrentSeq.Team_2.P2_Name != null)
                mCurrentSeq.Team_2.P2_Name.text = Singleton<WPGame>.Instance.OpponentPlayers[1].Wrestler.Form.Name;

            if (mCurrentSeq.Team_2.P2_Title != null)
            {
                mCurrentSeq.Team_2.P2_Title.text = Singleton<WPGame>.Instance.OpponentPlayers[1].Wrestler.Form.Title;
                mCurrentSeq.Team_2.P2_Title.color = Singleton<WPGame>.Instance.OpponentPlayers[1].Wrestler.Form.InnateCards[0].GetGemColorForText();
            }

            if (mCurrentSeq.Team_2.P1_GlowA != null)
                mCurrentSeq.Team_2.P1_GlowA.color = Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();
            if (mCurrentSeq.Team_2.P1_GlowB != null)
                mCurrentSeq.Team_2.P1_GlowB.color = Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();

            if (mCurrentSeq.Team_2.P2_GlowA != null)
                mCurrentSeq.Team_2.P2_GlowA.color = Singleton<WPGame>.Instance.OpponentPlayers[1].Wrestler.Form.InnateCards[0].GetGemColorForText();
            if (mCurrentSeq.Team_2.P2_GlowB != null)
                mCurrentSeq.Team_2.P2_GlowB.color = Singleton<WPGame>.Instance.OpponentPlayers[1].Wrestler.Form.InnateCards[0].GetGemColorForText();

            // Linked teams show the Linked object and hide Unlinked; unlinked teams keep whatever
            // state the prefab had.
            if (mCurrentSeq.Team_1.isLinked)
            {
                if (mCurrentSeq.Team_1.Linked != null)
                    mCurrentSeq.Team_1.Linked.SetActive(true);

                if (mCurrentSeq.Team_1.Unlinked != null)
                    mCurrentSeq.Team_1.Unlinked.SetActive(false);
            }

            if (mCurrentSeq.Team_2.isLinked)
            {
                if (mCurrentSeq.Team_2.Linked != null)
                    mCurrentSeq.Team_2.Linked.SetActive(true);

                if (mCurrentSeq.Team_2.Unlinked != null)
                    mCurrentSeq.Team_2.Unlinked.SetActive(false);
            }
        }
        else
        {
            //SINGLE, TRIPLE THREAT, FATAL 4-WAY

            if (mCurrentSeq.Team_1.P1_Name != null)
                mCurrentSeq.Team_1.P1_Name.text = Singleton<WPGame>.Instance.UserPlayers[0].Wrestler.Form.Name;

            // Only the first player of each side is shown here, and both the P1 and P2 glows take
            // that player's color.
            if (mCurrentSeq.Team_1.P1_Title != null)
            {
                mCurrentSeq.Team_1.P1_Title.text = Singleton<WPGame>.Instance.UserPlayers[0].Wrestler.Form.Title;
                mCurrentSeq.Team_1.P1_Title.color = Singleton<WPGame>.Instance.UserPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();
            }

            if (mCurrentSeq.Team_1.P1_GlowA != null)
                mCurrentSeq.Team_1.P1_GlowA.color = Singleton<WPGame>.Instance.UserPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();
            if (mCurrentSeq.Team_1.P1_GlowB != null)
                mCurrentSeq.Team_1.P1_GlowB.color = Singleton<WPGame>.Instance.UserPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();

            if (mCurrentSeq.Team_1.P2_GlowA != null)
                mCurrentSeq.Team_1.P2_GlowA.color = Singleton<WPGame>.Instance.UserPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();
            if (mCurrentSeq.Team_1.P2_GlowB != null)
                mCurrentSeq.Team_1.P2_GlowB.color = Singleton<WPGame>.Instance.UserPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();

            if (mCurrentSeq.Team_2.P1_Name != null)
                mCurrentSeq.Team_2.P1_Name.text = Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler.Form.Name;

            if (mCurrentSeq.Team_2.P1_Title != null)
            {
                mCurrentSeq.Team_2.P1_Title.text = Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler.Form.Title;
                mCurrentSeq.Team_2.P1_Title.color = Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();
            }

            if (mCurrentSeq.Team_2.P1_GlowA != null)
                mCurrentSeq.Team_2.P1_GlowA.color = Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();
            if (mCurrentSeq.Team_2.P1_GlowB != null)
                mCurrentSeq.Team_2.P1_GlowB.color = Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();

            if (mCurrentSeq.Team_2.P2_GlowA != null)
                mCurrentSeq.Team_2.P2_GlowA.color = Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();
            if (mCurrentSeq.Team_2.P2_GlowB != null)
                mCurrentSeq.Team_2.P2_GlowB.color = Singleton<WPGame>.Instance.OpponentPlayers[0].Wrestler.Form.InnateCards[0].GetGemColorForText();
        }
    }

    /// <summary>
    /// Mirrors IntroSequence but calls InitTag and waits ten frames. Whole teams are animated
    /// together, so only AllPlayers slots 0 and 1 start an animation, while any other occupied slot
    /// still adds to mActiveAnimCount.
    /// </summary>
    IEnumerator IntroSequenceTag()
    {
        mIntroCompleted = false;

        Singleton<BattleWrestlerIntroLoader>.Instance.GetController().InitTag();
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(CrowdStartSound, false);

        for (int i = 0; i < 10; i++)
            yield return 0;

        SetupNamePlates();
        mVSTweenDone = true;

        if (mLoadDoneCallback != null)
        {
            mLoadDoneCallback.Invoke();
            mLoadDoneCallback = null;
        }


        for (int i = 0; i < mCurrentSeq.TweenSets.Length; i++)
        {
            var currentTweens = mCurrentSeq.TweenSets[i].ShowTweens;

            mActiveTweenCount = 0;
            mActiveAnimCount = 0;

            for (int j = 0; j < currentTweens.Length; j++)
            {
                var tweenUnit = currentTweens[j];
                if (tweenUnit != null)
                {
                    mActiveTweenCount++;
                    tweenUnit.PlayWithCallback(SetCurrentTweenDone);

                }

                int index = j + (currentTweens.Length * i);

                PlayerState foundPlayer = Singleton<WPGame>.Instance.AllPlayers[index];

                if (foundPlayer != null)
                {
                    mActiveAnimCount++;

                    if (index == 0)
                    {
                        // Slot 0 animates the user's team as team 0.
                        Singleton<BattleWrestlerIntroLoader>.Instance.GetController().
                            PlayWrestlerTagAnims(Singleton<WPGame>.Instance.UserPlayers, 0);
                    }
                    else if (index == 1)
                    {
                        // Slot 1 animates the opponent team as team 1.
                        Singleton<BattleWrestlerIntroLoader>.Instance.GetController().
                            PlayWrestlerTagAnims(Singleton<WPGame>.Instance.OpponentPlayers, 1);
                    }
                }

                yield return new WaitForSeconds(ForceIntervalFigherTweens);
            }

            while (mActiveTweenCount != 0 || mActiveAnimCount != 0)
                yield return null;

            if (i < mCurrentSeq.TweenSets.Length - 1)
            {
                mVSTweenDone = false;
                mCurrentSeq.VSTweens[i].PlayWithCallback(SetVSTweenDone);
            }

            while (!mVSTweenDone)
                yield return null;
        }

        yield return new WaitForSeconds(ForceInterval);

        mCurrentSeq.HideTween.PlayWithCallback(CallbackAfterEntrance);
        if (mCurrentSeq.HideTween2 != null)
            mCurrentSeq.HideTween2.Play();

        mIntroCompleted = true;
        CallImmediatelyAfterIntro();
    }

    void SetVSTweenDone()
    {
        mVSTweenDone = true;
    }

    public void SetCurrentTweenDone()
    {
        mActiveTweenCount--;
    }

    public void SetCurrentAnimationDone()
    {
        mActiveAnimCount--;
    }

    /// <summary>
    /// A survival match uses the survival unit whatever the match type. A type not in the switch
    /// (the one-on-one special matches) plays the single match's unit.
    /// </summary>
    public IntroTweenUnit GetTweenUnit(SpecialMatchType matchType)
    {
        // Starts at the single-match unit so that match types missing from the switch fall back to
        // it.
        IntroTweenUnit tempU = SingleMatchUnit;

        if (Singleton<WPGame>.Instance.isSurvivalMatch)
        {
            tempU = SurvivalMatchUnit;
            return tempU;
        }

        switch (matchType)
        {
            case SpecialMatchType.Single:
                tempU = SingleMatchUnit;
                break;
            case SpecialMatchType.TagTeam:
                tempU = TagMatchUnit;
                break;
            case SpecialMatchType.TripleThreat:
                tempU = TripleThreatUnit;
                break;
            case SpecialMatchType.FatalFourWay:
                tempU = FatalFourwayUnit;
                break;
            case SpecialMatchType.SixMenTagMatch:
                tempU = SixMenTagMatchUnit;
                break;
        }

        return tempU;
    }

    /// <summary>
    /// Reached from a hide tween and, in survival matches, also from IE_ForceStartMatchCallback.
    /// The sequence callback is cleared after its first use, so it fires only once whichever path
    /// arrives first.
    /// </summary>
    void CallbackAfterEntrance()
    {
        Singleton<BattleWrestlerIntroLoader>.Instance.GetController().ResetWrestlerUnits();
        Singleton<BattleWrestlerIntroLoader>.Instance.GetController().EnableIntroCameras(false, false);
        Singleton<BattleWrestlerIntroLoader>.Instance.GetController().RemoveRenderTargetFromIntroCameras();

        if (mSequenceDoneCallback != null)
        {
            mSequenceDoneCallback.Invoke();
            mSequenceDoneCallback = null;
        }
        OnCompleteIntro();
    }

    /// <summary>
    /// Destroys the parent object of each render target image, hides this canvas, then has both
    /// loaders destroy their controllers, which ends with this panel's own object being destroyed
    /// if it is the one IntroPanelLoader holds.
    /// </summary>
    public void OnCompleteIntro()
    {
        for (int i = 0; i < RenderTargets.Length; i++)
        {
            var RendAnchor = RenderTargets[i].transform.parent.gameObject;
            Destroy(RendAnchor);
        }
        RenderTargets.Initialize();

        GetComponent<Canvas>().enabled = false;

        Singleton<BattleWrestlerIntroLoader>.Instance.DestroyController();
        Singleton<IntroPanelLoader>.Instance.DestroyController();
    }

    public void CallImmediatelyAfterIntro()
    {
        // Hands the screen over to the fight camera and the battle HUD as soon as the intro is
        // marked complete, before the hide tween finishes.
        Singleton<WrestlerFightCamera>.Instance.FightCam.enabled = true;
        Singleton<BattleHudController>.Instance.EnableBattleHudCanvas(true);
        Singleton<BattleHudController>.Instance.EnableTextToFitScale(true);

        //Survival Mode
        if (Singleton<WPGame>.Instance.isSurvivalMatch)
            StartCoroutine(IE_ForceStartMatchCallback());
    }

    /// <summary>
    /// In survival matches, ends the intro two seconds after the handover even if no hide tween has
    /// completed.
    /// </summary>
    IEnumerator IE_ForceStartMatchCallback()
    {
        yield return new WaitForSeconds(2f);
        CallbackAfterEntrance();
    }

    /// <summary>
    /// Tap-to-skip works only while a sequence is running. It stops the coroutine chosen by the
    /// same test PlayWrestlerEntranceSequence used, then repeats the sequence's own ending: hide
    /// tween, completion flag and handover.
    /// </summary>
    void Update()
    {
        if (!mIntroCompleted && mCurrentSeq != null)
        {
            if (Input.GetMouseButtonDown(0))
            {
                SpecialMatchType matchType = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.MatchType;

                if (EnableJointTagIntro && matchType == SpecialMatchType.TagTeam)
                    StopCoroutine("IntroSequenceTag");
                else
                    StopCoroutine("IntroSequence");

                mCurrentSeq.HideTween.PlayWithCallback(CallbackAfterEntrance);
                if (mCurrentSeq.HideTween2 != null)
                    mCurrentSeq.HideTween2.Play();

                mIntroCompleted = true;
                CallImmediatelyAfterIntro();
            }
        }
    }


}
