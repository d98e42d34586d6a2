// Plain stand-in for Prime31's Etcetera Android plugin (native dialogs and notifications). This host
// is no Android device: a dialog is shown as an object in the scene (its texts readable, its button
// clickable by the host), and its button or cancel raise the manager's events as the device would.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class EtceteraAndroid
{
    internal const string ProgressDialogName = "EtceteraProgressDialog";
    internal const string AlertName = "EtceteraAlert";

    static GameObject progressDialog;
    static GameObject alert;
    static readonly List<string> notifications = new List<string>();

    public static void showProgressDialog(string title, string message)
    {
        hideProgressDialog();
        progressDialog = Dialog(ProgressDialogName, title, message);
    }

    public static void hideProgressDialog()
    {
        if (progressDialog) UnityEngine.Object.Destroy(progressDialog);
        progressDialog = null;
    }

    public static void showAlert(string title, string message, string positiveButton)
    {
        showAlert(title, message, positiveButton, null);
    }

    public static void showAlert(string title, string message, string positiveButton, string negativeButton)
    {
        if (alert) UnityEngine.Object.Destroy(alert);
        alert = Dialog(AlertName, title, message);
        AddButton(positiveButton, () => { Close(); EtceteraAndroidManager.RaiseAlertButtonClicked(positiveButton); });
        if (negativeButton != null)
            AddButton(negativeButton, () => { Close(); EtceteraAndroidManager.RaiseAlertButtonClicked(negativeButton); });
        AddButton("Cancel", () => { Close(); EtceteraAndroidManager.RaiseAlertCancelled(); });
    }

    /// <summary>The texts of the local notifications scheduled and not cancelled, in order (the device's list).</summary>
    public static IReadOnlyList<string> ScheduledNotifications { get { return notifications; } }

    public static void scheduleNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData, int requestCode)
    {
        // Only the title is kept and the delay is only logged, so nothing is ever shown; on a
        // device the plugin posts the notification with its title, subtitle and ticker text once
        // the delay has passed.
        notifications.Add(title);
        Debug.Log("Notification in " + secondsFromNow + "s: " + title);
    }

    public static void cancelAllNotifications()
    {
        notifications.Clear();
    }

    static void Close()
    {
        if (alert) UnityEngine.Object.Destroy(alert);
        alert = null;
    }

    static GameObject Dialog(string name, string title, string message)
    {
        var go = new GameObject(name, typeof(RectTransform));
        UnityEngine.Object.DontDestroyOnLoad(go);
        Label(go, "Title", title);
        Label(go, "Message", message);
        Debug.Log(name + ": " + title + " " + message);
        return go;
    }

    static void Label(GameObject parent, string name, string text)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        go.AddComponent<Text>().text = text;
    }

    static void AddButton(string text, Action onClick)
    {
        var go = new GameObject(text, typeof(RectTransform));
        go.transform.SetParent(alert.transform, false);
        go.AddComponent<Text>().text = text;
        go.AddComponent<Button>().onClick.AddListener(() => onClick());
    }
}

public static class EtceteraAndroidManager
{
    public static event Action<string> alertButtonClickedEvent;
    public static event Action alertCancelledEvent;

    internal static void RaiseAlertButtonClicked(string button) { if (alertButtonClickedEvent != null) alertButtonClickedEvent(button); }
    internal static void RaiseAlertCancelled() { if (alertCancelledEvent != null) alertCancelledEvent(); }
}
