/*
 * Wraps server requests for currency balances, regeneration timers, currency conversion, XP,
 * posters, color TP, tokens and daily rewards. Each method builds a TFServerOp from
 * Multiplayer.Multiplayer with the current SessionManager session and passes the optional callback
 * through. Most methods register the op with ICMultiplayer.BlockTillMessage under a matching
 * message type before calling Execute. GetCurrency executes without that registration.
 * GetDailyRewards returns its op unexecuted.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class CurrencyManager : Singleton<CurrencyManager>
{
	public CurrencyManager() 
	{
	}

	public void RefreshCurrency(MessageCallback callback = null)
	{
		TFServerOp op = Multiplayer.Multiplayer.GetAllCurrency(SessionManager.Instance.theSession, callback);
		// Registration happens before Execute, so the op is already tied to its message type when
		// the request is sent.
		ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_CURRENCY, null, op);
		op.Execute();
	}

	public void RefreshAllCurrencyRegenerationTimer(MessageCallback callback = null)
	{
		TFServerOp op = Multiplayer.Multiplayer.GetAllCurrencyRegenerationTimers(SessionManager.Instance.theSession, callback);
		ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_CURRENCY_REGEN_TIMERS, null, op);
		op.Execute();
	}

	
	// Retrieves the regeneration timers for the given currencies
	public void RefreshCurrencyRegenerationTimer(List<string> _currencyNames, MessageCallback callback = null)
	{
		// The list of names is passed through as given, with no check for null or empty.
		TFServerOp op = Multiplayer.Multiplayer.GetCurrencyRegenerationTimers(SessionManager.Instance.theSession, _currencyNames, callback);

		ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_CURRENCY_REGEN_TIMERS, null, op);
		op.Execute();
	}
	
	public void GetCurrency(string currencyName, MessageCallback callback = null)
	{
		// Wraps the single name in a one-element list so both overloads share one request path.
		List<string> currencyNames = new List<string>();
		currencyNames.Add(currencyName);

		GetCurrency(currencyNames, callback);
	}

	// Retrieves the data for a virtual currency balances
	public void GetCurrency(List<string> currencyNames, MessageCallback callback = null)
	{
		// Unlike the other requests, this one is executed without a BlockTillMessage registration.
		TFServerOp op = Multiplayer.Multiplayer.GetCurrency(SessionManager.Instance.theSession, currencyNames, callback);
		op.Execute();
	}
	
	// Converts virtual currency from source to destination currency
	public void ConvertCurrency(string packageId, MessageCallback callback = null, int overrideToAmount = 0)
	{
		// The default of 0 for overrideToAmount is passed through unchanged alongside the package
		// id.
		TFServerOp op = Multiplayer.Multiplayer.ConvertCurrency(SessionManager.Instance.theSession, packageId, callback, overrideToAmount);
		ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.CONVERT_CURRENCY, null, op);
		op.Execute();
	}
	
	// Get the XP amount for player
	public void GetPlayerRankXP(MessageCallback callback = null)
	{
		TFServerOp op = Multiplayer.Multiplayer.GetXP(SessionManager.Instance.theSession, callback);
		ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_XP, null, op);
		op.Execute();		
	}

	// Get all posters for player
	public void GetAllPosters(MessageCallback callback = null)
	{
		TFServerOp op = Multiplayer.Multiplayer.GetAllPosters(SessionManager.Instance.theSession, callback);
		ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_POSTERS, null, op);
		op.Execute();		
	}

	// Get all color TP for player
	public void GetAllColorTP(MessageCallback callback = null)
	{
		TFServerOp op = Multiplayer.Multiplayer.GetAllColorTP(SessionManager.Instance.theSession, callback);
		ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_COLOR_TP, null, op);
		op.Execute();
	}

	public void GetAllTokens(MessageCallback callback = null)
	{
		TFServerOp op = Multiplayer.Multiplayer.GetAllTokens(SessionManager.Instance.theSession, callback);
		ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_TOKENS, null, op);
		op.Execute();		
	}

	public TFServerOp GetDailyRewards(MessageCallback callback = null)
	{
		// The op is returned without Execute, so the caller must run it and may configure it
		// first.
		return Multiplayer.Multiplayer.GetDailyRewards(SessionManager.Instance.theSession, callback);
	}

}
