using System;
using System.Collections.Generic;
using Multiplayer;
using UnityEngine;

/// <summary>
/// The grab bags the store sells now (purchaseableGrabBags, by bag ID, as the server last
/// listed them) and the requests to buy and open a bag.
/// </summary>
/// <remarks>
/// GRABBAG_PURCHASABLE posts {"filter": "token" | "currency"}; its reply is a list of
/// {"id", "available", "end_time" (server seconds, 0 for none), "use_token"}. GRABBAG_OPEN posts
/// {"bag_id", "count", "buy", "cash_contract"}; what the opened bag gave arrives with its reply
/// (ICMultiplayer.onProcessGrabBagOpen).
/// </remarks>
public class GrabBagManager : Singleton<GrabBagManager>
{
	/// <summary>
	/// Which bags a listing asks for: the ones opened with tokens or the ones bought with a
	/// currency.
	/// </summary>
	public enum RequestBagsFilter
	{
		Token,
		Currency,
	}

	public Dictionary<string, GrabBag> purchaseableGrabBags = new Dictionary<string, GrabBag>();

	/// <summary>
	/// The filter of the listing whose reply is awaited, so its kind of bags can be replaced.
	/// </summary>
	private RequestBagsFilter mPendingFilter;

	/// <summary>
	/// Lists the bags of one kind on sale now; callback gets whether it worked once
	/// purchaseableGrabBags holds them. block holds the screen until the reply.
	/// </summary>
	public void RequestPurchasableBags(RequestBagsFilter filter, Action<bool> callback, bool block = true)
	{
		mPendingFilter = filter;
		Singleton<ICMultiplayer>.Instance.SetMessageHandler(ICMPMessageType.GRABBAG_PURCHASABLE, OnPurchasableBagsReceived);
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["filter"] = filter == RequestBagsFilter.Token ? "token" : "currency";
		TFServerOp op = new TFServerOp(Singleton<SessionManager>.Instance.theSession, ICUrls.GRABBAG_PURCHASABLE, parameters, delegate(bool success, Dictionary<string, object> dict)
		{
			if (callback != null)
			{
				callback(success);
			}
		});
		if (block)
		{
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GRABBAG_PURCHASABLE, null, op);
		}
		op.Execute();
	}

	/// <summary>
	/// Buys (isBuy) or opens with tokens count bags; a cash contract's bag is opened for the
	/// contract. A bought bag leaves the local stock once the server took the order.
	/// </summary>
	public void RequestGrabBagBuyOpen(string bagID, int count, bool isBuy, MessageCallback callback, bool isCashContract = false)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["bag_id"] = bagID;
		parameters["count"] = count;
		parameters["buy"] = isBuy;
		parameters["cash_contract"] = isCashContract;
		TFServerOp op = new TFServerOp(Singleton<SessionManager>.Instance.theSession, ICUrls.GRABBAG_OPEN, parameters, delegate(bool success, Dictionary<string, object> dict)
		{
			GrabBag bag;
			if (success && isBuy && purchaseableGrabBags.TryGetValue(bagID, out bag))
			{
				PurchaseGrabBagLocal(bagID, bag.Count - count);
			}
			if (callback != null)
			{
				callback(success, dict);
			}
		});
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GRABBAG_OPEN, null, op);
		op.Execute();
	}

	/// <summary>
	/// Sets the stock left of a bag on sale without asking the server (a test opening, or after a
	/// purchase).
	/// </summary>
	public void PurchaseGrabBagLocal(string bagID, int availableCount)
	{
		GrabBag bag;
		if (bagID != null && purchaseableGrabBags.TryGetValue(bagID, out bag))
		{
			bag.Count = Mathf.Max(0, availableCount);
		}
	}

	/// <summary>
	/// Makes a store tile (prefab, a StoreOfferTile) under parent that sells the bag on sale with
	/// this ID; a click on it goes to process. titleOverride replaces the bag's name. Null when
	/// the bag is not on sale.
	/// </summary>
	public GameObject AddGrabBagSellPanel(StoreTile.OnProcess process, GameObject parent, GameObject prefab, string bagID, string titleOverride = null)
	{
		GrabBag bag;
		if (parent == null || prefab == null || bagID == null || !purchaseableGrabBags.TryGetValue(bagID, out bag) || bag.Data == null)
		{
			return null;
		}
		GrabBagInfo info = new GrabBagInfo();
		info.SetAvailableGrabBag(bag);
		info.GeneratePool();

		GameObject tileObj = parent.InstantiateAsChild(prefab);
		StoreOfferTile tile = tileObj.GetComponent<StoreOfferTile>();
		if (tile != null)
		{
			tile.Setup(process, parent.transform.childCount - 1, info);
			if (tile.TitleLabel != null)
			{
				tile.TitleLabel.text = !string.IsNullOrEmpty(titleOverride) ? titleOverride : LORNETIALocalization.Get(bag.Data.DisplayName);
			}
		}
		return tileObj;
	}

	private bool OnPurchasableBagsReceived(ICMPMessageType messageType, List<object>.Enumerator dataEnumerator)
	{
		if (Singleton<ICMultiplayer>.Instance.GetMessageResponse(messageType).errorCode < 0)
		{
			return true;
		}
		List<object> list = dataEnumerator.Current as List<object>;
		if (list == null)
		{
			return true;
		}

		// The listing replaces the bags of its kind.
		bool tokenBags = mPendingFilter == RequestBagsFilter.Token;
		List<string> stale = new List<string>();
		foreach (KeyValuePair<string, GrabBag> pair in purchaseableGrabBags)
		{
			if (pair.Value.UseToken == tokenBags)
			{
				stale.Add(pair.Key);
			}
		}
		foreach (string id in stale)
		{
			purchaseableGrabBags.Remove(id);
		}

		foreach (object item in list)
		{
			Dictionary<string, object> dict = item as Dictionary<string, object>;
			if (dict == null)
			{
				continue;
			}
			string id = TFUtils.LoadString(dict, "id", string.Empty);
			GrabBagData data = GrabBagDataManager.Instance.GetData(id, true);
			if (data == null)
			{
				continue;
			}
			GrabBag bag = new GrabBag();
			bag.Populate(id, data, TFUtils.LoadInt(dict, "available", 0));
			bag.EndTime = TFUtils.LoadLong(dict, "end_time", 0);
			bag.UseToken = TFUtils.LoadBool(dict, "use_token", tokenBags);
			purchaseableGrabBags[id] = bag;
		}
		return true;
	}
}
