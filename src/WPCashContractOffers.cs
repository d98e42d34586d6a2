/*
 * Tracks cash-contract offers received as a dictionary keyed by contract ID. SyncData rebuilds the
 * list, links each contract to store entries that convert to its currency and, through them, to
 * cash-contract offers. It asks the main menu to refresh when the set of IDs changes. Owning any
 * cash-contract token clears all tracked offers. Lookups report validity, renewals and time left
 * using server time in Unix seconds, where an expireTime of 0 means no expiry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WPCashContractOffers
{
  /// <summary>
  /// One contract entry; storeData and contractData stay null until populateRelatedData runs.
  /// </summary>
  public class ContractOffer
  {
    public ContractOffer(string contractId)
    {
      this.contractId = contractId;
    }

    public String contractId { get; private set; }
    public CashContractData contractData { get; private set; }
    public List<StoreData> storeData { get; private set; }

    public bool isRenewal = false;
    public uint expireTime = 0; //record time in unix seconds

    /// <summary>
    /// Because expireTime is unsigned, the check only catches 0. Past expiry the unsigned
    /// difference wraps, and the int cast makes it negative in the default unchecked context before
    /// it is clamped: expire 1000 and now 1010 give -10, returned as 0.
    /// </summary>
    public int GetTimeLeft()
    {
      //if expire time is 0, just use arbitrarily high value as timeleft
      if (this.expireTime <= 0)
      {
        return int.MaxValue;
      }

      uint nowInUnix = TFUtils.ServerTimeUtc.UnixTimestamp();
      int timeleft = (int)(this.expireTime - nowInUnix);
      return (timeleft <= 0) ? 0 : timeleft;
    }

    public void populateRelatedData()
    {
      // Assigned before the early return, so a missing contract or currency leaves an empty list
      // rather than null.
      storeData = new List<StoreData>();
      this.contractData = CashContractDataManager.Instance.GetData(this.contractId, true);
      if (this.contractData == null || this.contractData.Currency == null)
        return;
      
      // Keeps every store entry that converts into this contract's currency.
      this.storeData = StoreDataManager.Instance.GetDatabase().FindAll(sd => sd.CurrencyConvertTo == this.contractData.Currency.ID);
    }

    /// <summary>
    /// Collects cash-contract offers whose hard-currency package is one of the linked store
    /// entries, and drops duplicates that several entries share.
    /// </summary>
    public List<OffersData> findRelatedOffers()
    {
      List<OffersData> relatedOffers = new List<OffersData>();

      if (this.storeData != null)
      {
        foreach (StoreData sd in this.storeData)
        {
          var currentStoreData = sd;
          List<OffersData> offerSearch = OffersDataManager.Instance.GetDatabase().FindAll(o => o.OfferType == OfferTypeEnum.CashContract && o.HardCurrencyPackageID == currentStoreData.ID);
          foreach (OffersData offerData in offerSearch)
          {
            if (!relatedOffers.Contains(offerData))
            {
              relatedOffers.Add(offerData);
            }
          }
        }
      }
      return relatedOffers;
    }

    /// <summary>
    /// Returns the first related offer that is active and listed in the session's Leanplum offer
    /// IDs, but only while the contract has time left; otherwise returns null.
    /// </summary>
    public OffersData findActiveOfferData()
    {
      string[] listOfActiveOffers = Singleton<SessionManager>.Instance.theSession.LeanplumVariables.OfferIDs;

      if (this.GetTimeLeft() > 0)
      {
        List<OffersData> listOfOffers = findRelatedOffers();
        foreach (OffersData offer in listOfOffers)
        {
          var offerIsActive = offer.IsActive();
          var offerExists = listOfActiveOffers.Contains(offer.ID);
          if (offerIsActive)
          {
            if (offerExists)
              return offer;
          }
        }
      }

      return null;
    }
  }
  private List<ContractOffer> validOffers = new List<ContractOffer>();

  public void SyncData(Dictionary<string, object> contractOfferdata)
  {
    // IDs from before this sync, kept to tell whether the set of offers changed.
    List<string> currentOfferIds = validOffers.ConvertAll(offer => offer.contractId);
    validOffers.Clear();
    foreach (KeyValuePair<string, object> kvp in contractOfferdata)
    {
      String contractId = kvp.Key;
      // Each value must be a dictionary; any other type throws here.
      Dictionary<string, object> data = (Dictionary<string, object>)kvp.Value;

      // Missing keys default to a non-renewal with an expireTime of 0, meaning no expiry.
      bool renewal = TFUtils.LoadBool(data, "renewal", false);
      uint expire = TFUtils.LoadUint(data, "expires", 0);

      ContractOffer newContractOffer = new ContractOffer(contractId);
      newContractOffer.isRenewal = renewal;
      newContractOffer.expireTime = expire;

      newContractOffer.populateRelatedData();

      validOffers.Add(newContractOffer);
    }

    // May empty the whole list when the player already holds a contract token, which counts as a
    // change if offers existed before.
    this.RemoveOffersForOwnedTokens();

    //sort validOffer so renewal offers are displayed first
    validOffers.Sort((a, b) => b.isRenewal.CompareTo(a.isRenewal));
    // A change means a different count or any ID not seen before. For example, [A, B] to [B, C]
    // has an equal count, but C is new, so the menu refreshes.
    bool needControllerRefresh = (currentOfferIds.Count != validOffers.Count);
    if(!needControllerRefresh)
    {
      foreach(ContractOffer off in validOffers)
      {
        if(!currentOfferIds.Contains(off.contractId))
        {
          needControllerRefresh = true;
          break;
        }
      }
    }

    if(needControllerRefresh)
    {
      Singleton<MainMenuController>.Instance.UpdateOffers(false);
    }
  }

  public void ClearOffers()
  {
    this.validOffers.Clear();
  }

  /// <summary>
  /// Returns true and clears every offer when any currency in the cash-contract token category has
  /// a positive amount.
  /// </summary>
  public bool RemoveOffersForOwnedTokens()
  {
    bool hasActiveTokens = false;
    List<CurrencyData> currencies = CurrencyDataManager.Instance.GetDatabase();
    WPResourceData resources = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;
    foreach (CurrencyData currency in currencies)
    {
      if (currency.CurrencyCategory == CurrencyCategoryEnum.CashContractToken && resources.GetCurrencyAmount(currency.ID) > 0)
      {
        hasActiveTokens = true;
        break;
      }
    }

    if (hasActiveTokens)
    {
      this.ClearOffers();
      return true;
    }

    return false;
  }

  public bool RemoveExpiredOffers()
  {
    uint now = TFUtils.ServerTimeUtc.UnixTimestamp();
    // Offers with expireTime 0 are kept. So is an offer expiring exactly now, although GetTimeLeft
    // already reports 0 for it.
    int removed = this.validOffers.RemoveAll(cco => cco.expireTime > 0 && cco.expireTime < now);
    return removed > 0;
  }
  
    /// <summary>
    /// Offers of other types always count as valid. A cash-contract offer needs a tracked contract
    /// linked to its package, with time left.
    /// </summary>
    public bool IsOfferValid(OffersData offer)
    {
      if(offer.OfferType != OfferTypeEnum.CashContract) return true;
      ContractOffer contractOffer = this.GetOffer(offer);
      return (contractOffer != null) && (contractOffer.GetTimeLeft() > 0);
    }

    public ContractOffer GetOffer(OffersData offerData)
    {
      // Matches through linked store entries. When several contracts match, the first in list
      // order wins, which after SyncData puts renewals first.
      return this.validOffers.Find(cco => cco.storeData != null && cco.storeData.Exists(sd => sd.ID == offerData.HardCurrencyPackageID));
    }

    public ContractOffer GetOffer(string contractId)
    {
      return this.validOffers.Find(o => o.contractId == contractId);
    }

    public ContractOffer FindRenewalOffer()
    {
      uint now = TFUtils.ServerTimeUtc.UnixTimestamp();
      // First renewal that has no expiry or has not yet expired.
      return this.validOffers.Find(o => o.isRenewal && (o.expireTime <= 0 || now < o.expireTime) );
    }

    public bool IsTrackingOffers()
    {
        return validOffers.Count() > 0;
    }

    public ContractOffer FindAnyValidOffer()
    {
      // Calls findActiveOfferData on each contract in order, reading related offers and session
      // IDs for each until one matches.
      return this.validOffers.Find(o => o.findActiveOfferData() != null);
    }

    public int GetRenewalTimeLeft()
    {
      ContractOffer renewal = this.FindRenewalOffer();
      // Returns 0 when no renewal is tracked, and int.MaxValue when the renewal has no expiry.
      return (renewal == null) ? 0 : renewal.GetTimeLeft();
    }
}
