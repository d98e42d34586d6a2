// Plain stand-in for the push service behind the Cymetec platform's Android plugin (Urban Airship
// remote notifications). This host is no device and gets no pushes: it has no device token (push
// channel) unless a test gives one. As the plugin does, it tells the game's push component (the
// "Promo" object, Cymetec.UrbanAirship.UrbanAirship) by message: a channel registered, a push with a
// deep link opened.
using UnityEngine;

public static class AirshipPushService
{
    /// <summary>The device's push channel; null until a test registers one.</summary>
    public static string ChannelId { get; private set; }

    /// <summary>The device got its push channel (its token) from the service.</summary>
    public static void RegisterChannel(string channelId)
    {
        ChannelId = channelId;
        Send("HandleAirshipChannelRegistered", channelId);
    }

    /// <summary>The player opened a push that carries a deep link.</summary>
    public static void OpenPush(string deepLink)
    {
        Send("HandleDeepLink", deepLink);
    }

    static void Send(string method, string argument)
    {
        GameObject promo = GameObject.Find("Promo");
        if (promo != null)
            promo.SendMessage(method, argument);
    }
}
