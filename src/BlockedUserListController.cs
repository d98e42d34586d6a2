/*
 * Lists the player's blocked users as rows built from a prefab under ScrollView. Opening the menu
 * subscribes to block and unblock events and rebuilds the list from saved data, and after that
 * single rows are added or removed as events arrive. Hiding plays the hide tween and unsubscribes.
 * A show must be matched by a hide, or the events are subscribed twice and each block adds two
 * rows.
 */
using System.Collections.Generic;

using UnityEngine;
using DG.Tweening;

public class BlockedUserListController : MonoBehaviour
{
    public UITweenController ShowTween;
    public UITweenController HideTween;
    public Transform ScrollView;
    public GameObject PrefabBlockedUserEntry;

    public void PlayShowTween()
    {
        ShowTween.Play();
    }

    public void MenuInitializeFunc()
    {

    }
    public void MenuShowFunc()
    {
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.onBlockUser += OnBlockUser;
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.onUnblockUser += OnUnBlockUser;
        Populate();
    }

    /// <summary>
    /// Destroys every existing row, then creates one row per blocked-users entry, with the
    /// dictionary key as the row's UUID and the value as its displayed name.
    /// </summary>
    public void Populate()
    {
        UnityExtensions.DestroyAllChildren(ScrollView);
        Dictionary<string,string>.Enumerator en = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetBlockedUsersEnumerator();
        while (en.MoveNext())
        {
            var item = en.Current;
            GameObject clone = ScrollView.InstantiateAsChild(PrefabBlockedUserEntry);
            WLUIBlockedUserItem clonedItem = clone.GetComponent<WLUIBlockedUserItem>();
            if (clonedItem != null)
            {
                clonedItem.UUID = item.Key;
                clonedItem.Name.text = item.Value;
            }
        }
    }

    public void MenuHideFunc()
    {
        HideTween.Play();

        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.onBlockUser -= OnBlockUser;
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.onUnblockUser -= OnUnBlockUser;
    }

    /// <summary>
    /// Goes back only when the top screen is the blocked-user screen, so another screen pushed on
    /// top isn't popped; the hide runs either way.
    /// </summary>
    public void OnClickBack()
    {
        UIScreen uiScreen = Singleton<UIManager>.Instance.TopScreen();
        if (uiScreen.m_PrefabShortName == "frontEnd_blocked_user")
        {
            uiScreen.Back();
        }
        MenuHideFunc();
    }

    /// <summary>
    /// Adds a row only when the saved data can find a name for the id.
    /// </summary>
    void OnBlockUser(string udid)
    {
        string name;
        if(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.FindBlockedUserName(udid, out name))
        {
            GameObject clone = ScrollView.InstantiateAsChild(PrefabBlockedUserEntry);
            WLUIBlockedUserItem clonedItem = clone.GetComponent<WLUIBlockedUserItem>();
            if (clonedItem != null)
            {
                clonedItem.UUID = udid;
                clonedItem.Name.text = name;
            }
        }
    }

    /// <summary>
    /// Destroys only the first row whose UUID matches.
    /// </summary>
    void OnUnBlockUser(string udid)
    {
        WLUIBlockedUserItem[] takeAll = ScrollView.GetComponentsInChildren<WLUIBlockedUserItem>();
        for (int i = 0; i < takeAll.Length; i++)
        {
            if (takeAll[i].UUID == udid)
            {
                Destroy(takeAll[i].gameObject);
                break;
            }
        }
    }
}
