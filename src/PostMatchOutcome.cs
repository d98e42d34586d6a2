/*
 * Builds the post-match reveal sequence. Create picks the victory or defeat path from the
 * controller's isVictory flag. Each path first recolours the star images, then returns a
 * PostMatchRevealCommand of chained steps. Both paths add three steps, in the order of their Add
 * calls: a parallel opening group of music, transition, crowd and result-panel tweens; a wait; and
 * the hide tweens. The same victoryStars images serve both paths, so the defeat path must reset
 * them to the off colour.
 */
using UnityEngine;

public class PostMatchOutcome : PostMatchReveal
{
    [SerializeField]
    private UITweenController transitionTween;
    [SerializeField]
    private UITweenController crowdTween;
    [SerializeField]
    private UITweenController defeatCrowdTween;
    public UITweenController flashUpTween;
    public UITweenController flashDownTween;
    
    [SerializeField]
    private UITweenController victoryShowTween;
    [SerializeField]
    private UITweenController victoryHideTween;

    [SerializeField]
    private UITweenController defeatShowTween;
    [SerializeField]
    private UITweenController defeatHideTween;

    [SerializeField, Space]
    private UnityEngine.UI.Image[] victoryStars;
    [SerializeField]
    private Color victoryStarOffColor;
    [SerializeField]
    private Color victoryStarOnColor;

    [SerializeField]
    private float pauseDuration = 1.0f;
    [SerializeField]
    private float defeatPauseDuration;

    public override PostMatchRevealCommand Create(PostMatchController_r16 controller)
    {
        return (controller.isVictory) ? CreateVictory(controller) : CreateDefeat(controller);
    }

    private PostMatchRevealCommand CreateVictory(PostMatchController_r16 controller)
    {
        // Stars below starCount are lit and the rest are dimmed. With three images and a starCount
        // of 2, images 0 and 1 get the on colour and image 2 gets the off colour.
        int starCount = RewardManager.GetStarCount(true);
        for (int i = 0; i < this.victoryStars.Length; i++)
        {
            if (i >= starCount)
            {
                this.victoryStars[i].color = this.victoryStarOffColor;
            }
            else
            {
                this.victoryStars[i].color = this.victoryStarOnColor;
            }
        }

        PostMatchRevealCommand command = new PostMatchRevealCommand();
        command.Add(new Commands.ParallelCommand
        (
            new Commands.ActionCommand(() =>
            {
                LORNETIAMusicController.Instance.PlayVictoryMusic(true);
            }),
            new Commands.UITweenCommand(transitionTween),
            new Commands.UITweenCommand(0.1f, crowdTween),
            new Commands.ParallelCommand(1.0f,
                new Commands.UITweenCommand(victoryShowTween),
                new Commands.UITweenCommand(0.3f, flashUpTween))
        ));
        // The inspector-set pauseDuration (1 second by default) separates the reveal group from
        // the hide group.
        command.Add(new Commands.WaitCommand(pauseDuration));
        command.Add(new Commands.ParallelCommand(
            new Commands.UITweenCommand(flashDownTween),
            new Commands.UITweenCommand(victoryHideTween)
        ));
        return command;
    }

    private PostMatchRevealCommand CreateDefeat(PostMatchController_r16 controller)
    {
        int starCount = RewardManager.GetStarCount(true);
        // Defeat shows no earned stars, so every image gets the off colour whatever starCount is.
        for (int i = 0; i < this.victoryStars.Length; i++)
        {
            this.victoryStars[i].color = this.victoryStarOffColor;
        }

        PostMatchRevealCommand command = new PostMatchRevealCommand();
        command.Add(new Commands.ParallelCommand
        (
            new Commands.UITweenCommand(transitionTween),
            new Commands.ActionCommand(() =>
            {
                LORNETIAMusicController.Instance.PlayVictoryMusic(false);
            }),
            new Commands.UITweenCommand(0.1f, defeatCrowdTween),
            new Commands.UITweenCommand(1.0f, defeatShowTween)
        ));
        // defeatPauseDuration has no initialiser, so unless it is set in the inspector it is 0 and
        // the hide tween follows the reveal group without a pause.
        command.Add(new Commands.WaitCommand(defeatPauseDuration));
        command.Add(new Commands.UITweenCommand(defeatHideTween));
        return command;
    }
}
