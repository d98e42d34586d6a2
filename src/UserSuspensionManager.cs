/*
 * Applies a player's ban from the loaded save data. The two Block methods and the per-frame
 * perma-ban check each show a popup with a localized title and body when a ban applies and the
 * server clock has not passed its end time. Each popup's body text gets a pointer-up trigger that
 * opens a localized help URL. Closing the popup clears that trigger, or quits the app for a
 * perma-ban. The Compute methods build texts from explicit values, and the properties feed them
 * current player data, where UserBanStatus holds a BanType and UserBanType holds a BanStatus.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UserSuspensionManager : Singleton<UserSuspensionManager>
{  
  public static String MailTitleLocalizationString = "!!BAN_TOOL_LOC_TITLE";
  public static String MailBodyLocalizationString = "!!BAN_TOOL_LOC_BODY";

  /// <summary>
  /// Set each time a popup body is wired up, and read on click by ClickExternalUrl.
  /// </summary>
  public String ExternalUrl;

  /// <summary>
  /// Stays true until the perma-ban popup has been shown once, so Update stops polling after that.
  /// </summary>
  private bool mBanDialogNotShown = true;

  private void CloseApp()
  {
    // Used only as the perma-ban popup's close callback, so closing that popup ends the app.
    Application.Quit();
  }

  /// <summary>
  /// Returns true when tournaments may be entered and false after showing the popup, the opposite
  /// sense to BlockChatAccessIfRequested. A ban whose end time equals the server time still blocks.
  /// </summary>
  public bool BlockTournamentAccessIfRequested()
  {
    if(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PlayerDataLoaded &&
         Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanned)
    {
      if(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanStatus == WPPlayerData.BanType.TournamentOnly ||
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanStatus == WPPlayerData.BanType.TournamentAndChat)
      {
        if(TFUtils.ServerTimeUtc <= Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBannedUntil)
        {    
          // ClearEventTrigger runs when the popup closes, so the URL listener does not stay on the
          // shared body text.
          Singleton<SimplePopupController>.Instance.ShowMessage(BanTitle, BanBody,
            ClearEventTrigger, SimplePopupController.PopupPriority.QuitButton);

          AddEventTriggerForUrl(Singleton<SimplePopupController>.Instance.Body);            
          return false;
        }
      }
    }
    return true;
  }

  /// <summary>
  /// Returns true when chat is blocked and the popup was shown, and false otherwise, including
  /// while player data is not yet loaded.
  /// </summary>
  public bool BlockChatAccessIfRequested()
  {
    if(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PlayerDataLoaded &&
       Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanned)
    {
      if(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanStatus == WPPlayerData.BanType.ChatOnly ||
         Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanStatus == WPPlayerData.BanType.TournamentAndChat)
      {
        if(TFUtils.ServerTimeUtc <= Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBannedUntil)
        {
          Singleton<SimplePopupController>.Instance.ShowMessage(BanTitle, BanBody,
            ClearEventTrigger, SimplePopupController.PopupPriority.QuitButton);

          AddEventTriggerForUrl(Singleton<SimplePopupController>.Instance.Body);          
          return true;
        }
      }
    }
    return false;
  }

  /// <summary>
  /// Any ban type with a PermaBan status can reach the popup. Returns false once the popup is
  /// shown, which Update stores to stop polling. Returns true otherwise, including before data
  /// loads, so polling continues.
  /// </summary>
  public bool BlockOnlyIfPermaBanned()
  {        
    if(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PlayerDataLoaded &&
       Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanned &&
       (int)Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanType == (int)WPPlayerData.BanStatus.PermaBan)          
    {
      if(TFUtils.ServerTimeUtc <= Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBannedUntil)
      {
        Singleton<SimplePopupController>.Instance.ShowMessage(BanTitle, BanBody,
          CloseApp, SimplePopupController.PopupPriority.QuitButton);

        AddEventTriggerForUrl(Singleton<SimplePopupController>.Instance.Body);
        mBanDialogNotShown = false;
        return false;
      }
    }
    return true;
  }    

  /// <summary>
  /// Reuses the body text's EventTrigger or adds one, turning on raycastTarget so the text can
  /// receive pointer events at all.
  /// </summary>
  private void AddEventTriggerForUrl(Text bodyText)
  {    
    EventTrigger eventTrigger = bodyText.gameObject.GetComponent<EventTrigger>();
    if(eventTrigger == null)
    {
      eventTrigger = bodyText.gameObject.AddComponent<EventTrigger>();      
      bodyText.raycastTarget = true;
    }

    // Clearing first leaves a single listener, so repeated popups do not open the URL several
    // times per click.
    eventTrigger.triggers.Clear();
    EventTrigger.TriggerEvent triggerEvent = new EventTrigger.TriggerEvent();
    triggerEvent.AddListener((PointerEventData) => { ClickExternalUrl(); });
    EventTrigger.Entry entry =  new EventTrigger.Entry {
      callback = triggerEvent,
      eventID = EventTriggerType.PointerUp,
    };
    eventTrigger.triggers.Add(entry);
   
    // Assigned after the trigger is added, but before any click can reach ClickExternalUrl.
    ExternalUrl = LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_FAQ_URL");
  }

  private void ClickExternalUrl()
  {
    // An empty localized URL opens nothing.
    if(ExternalUrl != String.Empty)
      Application.OpenURL(ExternalUrl);
  }

  private void ClearEventTrigger()
  {
    // Relies on the trigger that AddEventTriggerForUrl left on the same body text.
    EventTrigger eventTrigger = Singleton<SimplePopupController>.Instance.Body.gameObject.GetComponent<EventTrigger>();
    eventTrigger.triggers.Clear();
  }

  /// <summary>
  /// Polls every frame until player data is loaded and the perma-ban popup has been shown. With no
  /// current perma-ban, polling simply continues.
  /// </summary>
  private void Update()
  {
    if(mBanDialogNotShown)
      mBanDialogNotShown = BlockOnlyIfPermaBanned();
  }

  /// <summary>
  /// Any value not listed falls back to the unlocalized text "Not Banned".
  /// </summary>
  public String ComputeBanTypeVerbose(WPPlayerData.BanType banType)
  {
    switch (banType)
    {
      case WPPlayerData.BanType.EntireApp:
        return LORNETIALocalization.Get("!!BAN_TOOL_STATUS_APP");
      case WPPlayerData.BanType.ChatOnly:
        return LORNETIALocalization.Get("!!BAN_TOOL_STATUS_CHAT");
      case WPPlayerData.BanType.TournamentOnly:
        return LORNETIALocalization.Get("!!BAN_TOOL_STATUS_PVP");
      case WPPlayerData.BanType.TournamentAndChat:
        return LORNETIALocalization.Get("!!BAN_TOOL_STATUS_PVP_CHAT");
    }

    return "Not Banned";
  }

  /// <summary>
  /// A PermaBan gets a ban title for its type and any other status gets a suspension title. For
  /// example, PermaBan with ChatOnly gives the chat-ban title, while a non-perma EntireApp falls
  /// through to the general suspension title.
  /// </summary>
  public String ComputeBanTitle(WPPlayerData.BanStatus banStatus, WPPlayerData.BanType banType)
  {
    if(banStatus == WPPlayerData.BanStatus.PermaBan)
    {
      switch (banType)
      {
        case WPPlayerData.BanType.ChatOnly:
          return LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_TITLE_CHAT_BAN");
        case WPPlayerData.BanType.TournamentOnly:
          return LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_TITLE_TOURNEY_BAN");
        case WPPlayerData.BanType.TournamentAndChat:
          return LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_TITLE_CHAT_TOURNEY_BAN");
        default:
          return LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_TITLE_BAN");
      }
    }
    
    switch (banType)
    {
      case WPPlayerData.BanType.ChatOnly:
        return LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_TITLE_CHAT_SUSPEND");
      case WPPlayerData.BanType.TournamentOnly:
        return LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_TITLE_TOURNEY_SUSPEND");
      case WPPlayerData.BanType.TournamentAndChat:
        return LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_TITLE_CHAT_TOURNEY_SUSPEND");
    }
    return LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_TITLE_SUSPEND");
  }

  /// <summary>
  /// Picks the ban or suspension template by status, then fills its placeholders. The "g" format
  /// writes banUntil as the culture's short date and short time, and the reason is followed by a
  /// blank line.
  /// </summary>
  public String ComputeBanBody(WPPlayerData.BanStatus banStatus, WPPlayerData.BanType banType, DateTime banUntil, String banReason)
  {    
    String BanBodySuspensionLocalized = LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_BODY_SUSPEND");
    String BanBodyBannedLocalized = LORNETIALocalization.Get("!!BAN_TOOL_CONTACT_BODY_BAN");

    String BanTypeName = ComputeBanTypeVerbose(banType);
    String depTypeString = String.Empty;

    if(banStatus == WPPlayerData.BanStatus.PermaBan)
      depTypeString = BanBodyBannedLocalized;
    else
      depTypeString = BanBodySuspensionLocalized;

    depTypeString =
      depTypeString.Replace("{{ban_type}}", BanTypeName).Replace("{{ban_length}}", String.Format("{0:g}", banUntil))
        .Replace("{{ban_reason}}", banReason + "\n\n");

    return depTypeString;
  }

  public String BanTypeVerbose
  {
    get
    {
      return ComputeBanTypeVerbose(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanStatus);
    }

    // The empty private setters make these properties read-only from outside, and any assignment
    // inside the class is ignored.
    private set { }
  }

  public String BanTitle
  {
    get
    {
      // Passes UserBanType as the status and UserBanStatus as the type, matching how the save data
      // stores them.
      return ComputeBanTitle(
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanType,
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanStatus);
    }

    private set { }
  }

  public String BanBody
  {
    get
    {            
      return ComputeBanBody(
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanType,
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanStatus,
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBannedUntil,
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanReason);
    }

    private set { }
  }

  public String MailTitle
  {
    get
    {
      return BanTitle;
    }

    private set { }
  }

  public String MailBody
  {
    get
    {
      return BanBody;
    }

    private set { }
  }

  /// <summary>
  /// Unlike BlockChatAccessIfRequested, this checks neither that data is loaded nor the end time,
  /// so it reads true for an expired chat ban while UserBanned is still set.
  /// </summary>
  public bool PlayerBannedFromChat
  {
    get
    {
      if(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanned)
      {
        if(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanStatus == WPPlayerData.BanType.ChatOnly ||
           Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanStatus == WPPlayerData.BanType.TournamentAndChat)
          return true;
      }
      return false;
    }

    private set { }
  }

  /// <summary>
  /// Tournament counterpart of PlayerBannedFromChat, likewise without the loaded or end-time
  /// checks.
  /// </summary>
  public bool PlayerBannedFromTournaments
  {
    get
    {
      if(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanned)
      {
        if(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanStatus == WPPlayerData.BanType.TournamentOnly ||
           Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UserBanStatus == WPPlayerData.BanType.TournamentAndChat)
          return true;
      }
      return false;
    }

    private set { }
  }
}
