public class FactionDetailsViewOnlyController : FactionDetailsController
{
    #region Constants
    public const string prefabName = "frontEnd_allianceDetail_ViewOnly";
    #endregion

    /// <summary>
    /// Runs after the base fills every field, then hides all action controls. The result shows a
    /// faction read-only, with no join, request, edit, search or mass-message options.
    /// </summary>
    protected override void Populate(AllianceData _data)
    {
        base.Populate (_data);

        // Turn off all buttons
        buttonParent.SetActive (false);
        goEditButton.SetActive (false);
        goMassMessageButton.SetActive (false);
        joinParent.SetActive (false);
        requestParent.SetActive (false);
        closedParent.SetActive (false);
        searchParent.SetActive (false);

        //turn off the fields we don't want to be edited
        recruitingMessageButton.interactable = false;
    }
}
