/*
 * Holds a player's ban type, ban status, end time and reason together.
 */
using System;

public struct BanParameters
{
	public WPPlayerData.BanStatus UserBanType;
	public WPPlayerData.BanType UserBanStatus;
	public DateTime UserBannedUntil;
	public string UserBanReason;
}
