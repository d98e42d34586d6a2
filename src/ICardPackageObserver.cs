/// <summary>
/// Callbacks for an observer of a CardPackController, one per event, and every one is passed the
/// controller that raised it, so one observer can tell several packs apart.
/// </summary>
public interface ICardPackageObserver
{
    void OnCardPackageIdle(CardPackController cardPack);
    void DidLoadCardPackageData(CardPackController cardPack);
    void DidChangeTheAmountOfActivedStars(CardPackController cardPack);
    void DidChangeTheAmountOfTaps(CardPackController cardPack);
    void WillRevealCardPackage(CardPackController cardPack);
    void RevealCardPackage(CardPackController cardPack);
    void DidRevealCardPackage(CardPackController cardPack);
    /// <summary>
    /// Unlike the other callbacks, this one also gets a flag, beginShowRecruitDisplay, alongside
    /// the controller.
    /// </summary>
    void DidRevealExtraInformation(CardPackController cardPack, bool beginShowRecruitDisplay);
    void DidRevealCardPackageImmediately(CardPackController cardPack);
}
