/*
 * Fills the post-match mode panel with the match title, subtitle, skyline images and optional
 * event logo from the controller, then returns a reveal command that plays the show tween.
 */
using Commands;
using UnityEngine;
using UnityEngine.UI;

public class PostMatchModeInfo : PostMatchReveal
{
    [SerializeField]
    protected UITweenController showTween;

    [SerializeField]
    protected UITweenController hideTween;

    [SerializeField]
    private LORNETIAText matchTitle;
    [SerializeField]
    private LORNETIAText matchSubtitle;
    [SerializeField]
    private Image EventLogoODL;
    [SerializeField]
    private Image SkylineODL;
    [SerializeField]
    private Image SkylineGenericODL;

    public override PostMatchRevealCommand Create(PostMatchController_r16 controller)
    {
        matchTitle.text = controller.title;
        matchSubtitle.text = controller.subtitle;

        // Both skyline images are requested on demand without checking their paths, unlike the
        // logo below.
        LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(controller.skylinePath, SkylineODL, null, null, false, true);
        LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(controller.skylinePathGeneric, SkylineGenericODL, null, null, false, true);

        // The logo is loaded only when a path is given; it is then shown as a simple image that
        // keeps its aspect ratio.
        if (!string.IsNullOrEmpty(controller.logoPath))
        {
            LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(controller.logoPath, EventLogoODL, null, null, false, true);
            EventLogoODL.type = Image.Type.Simple;
            EventLogoODL.preserveAspect = true;
        }

        var cmd = new PostMatchRevealCommand();

        //display it
        cmd.Add(new UITweenCommand(1f, this.showTween), false);

        return cmd;
    }
}
