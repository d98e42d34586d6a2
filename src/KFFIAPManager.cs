using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Purchasing;
using System;

/// <summary>
/// This class implements online shop functionality.
/// </summary>
public abstract class KFFIAPManager : LORNETIASingleton< KFFIAPManager >
{
	#region Data
	
	/// <summary>
	/// This is stored with XmlSerializer in PlayerPrefs, so it needs public fields and the
	/// parameterless constructor.
	/// </summary>
	[System.Serializable]
	public class PendingPurchase
	{	
		public string m_ProductID;
		public string m_OfferID;
		public string m_PackageID;
		public string m_Receipt;
		public string m_Signature;
		public string m_TransactionID;
		public string m_CurrencyLocal;
		public string m_AnalyticsId;
		public int m_AmountLocal;
		public int m_AmountUsd;
		
		public PendingPurchase() {}
		/// <summary>
		/// Amounts are in cents, and an empty currency is stored as USD.
		/// </summary>
		public PendingPurchase(string sProductID, string sPackageID, string sOfferID = " ", string sPurchaseDataOrReceipt = "", string sSignature = "", string sTransactionID = "", string currencyLocal = "", int amountLocal = 0, int amountUsd = 0, string analyticsId = "")
		{
			m_ProductID = sProductID;
			m_PackageID = sPackageID;
			m_OfferID = sOfferID;
			m_Receipt = sPurchaseDataOrReceipt;
			m_Signature = sSignature;
			m_TransactionID = sTransactionID;
			m_CurrencyLocal = !string.IsNullOrEmpty(currencyLocal) ? currencyLocal : "USD";
			m_AmountLocal = amountLocal;
			m_AmountUsd = amountUsd;
			m_AnalyticsId = analyticsId;
		}
		
		/// <summary>
		/// Every field is a string or an int, so this shallow copy is independent of the original.
		/// </summary>
		public PendingPurchase Clone()
		{
			return (PendingPurchase)this.MemberwiseClone();
		}
	}
	
	public enum TransactionResultType
	{
		Canceled,
		Failure,
		Succeeded,
		Retry, 
		InvalidReceipt,
		CommsError
	}
	
	//Used as a callback mechanism for getting product data back.
	public delegate void ProductListCallback( List< KFFIAPProduct > products, string error );
	
	//Used as a callback mechanism for unverified purchases.
	public delegate void PurchaseProductCallback( TransactionResultType resultType, string packageId, string offerId, string productId, string transactionId, string analyticsTransactionId, bool paymentAnalytics );
	
	//Used as a callback mechanism for incomplete purchases.
	public delegate void IncompletePurchaseCompletionCallback( bool bWasProcessed, string packageId, string offerId, string transactionId );
	
#endregion

#region Members
	
	/// <summary>
	/// These purchases are paid for but not yet confirmed by the server; they are saved to
	/// PlayerPrefs and matched by receipt.
	/// </summary>
	protected List< PendingPurchase > m_PendingPurchases = new List<PendingPurchase>();
	
	//You're only allowed to buy one thing at a time.
	private PendingPurchase m_LastPurchase = null;
	/// <summary>
	/// m_LastPurchase outlives m_CurrPurchase, so a late store or server response can still find
	/// the purchase.
	/// </summary>
	private PendingPurchase m_CurrPurchase = null;
	
	public  ProductListCallback m_GetProductDataCallback = null;
	
	//Unverified purchases callback
	private PurchaseProductCallback m_PurchaseProductUnverifiedCallback = new PurchaseProductCallback( delegate { } );
	
	//The callback that's called by the PurchaseProductVoucher
	private PurchaseProductCallback m_PurchaseProductCallback = new PurchaseProductCallback( delegate { } );
	
	//Just one incomplete purchase completion callback
	private IncompletePurchaseCompletionCallback m_IncompletePurchaseCompletionCallback = new IncompletePurchaseCompletionCallback( delegate { } );
	
	//Incomplete purchases
	private bool					m_IPResponseSuccess = false;
	private Dictionary< string, object > m_IPResponseDict = null;
	private bool					m_IPHaveResponse = false;
	private object					m_IPLock = new object();
	
	//Current Purchases
	private bool					m_ResponseSuccess = false;
	private Dictionary< string, object > m_ResponseDict = null;
	private bool					m_HaveResponse = false;
	private object					m_Lock = new object();
	
#endregion

#region Virtual Platform Functions
	private string getStoreId()
	{
		if (this.shouldUseTestStore())
		{
			return "test";
		}
		
		return "gp";
	}
	
	public bool shouldUseTestStore()
	{
		return false;
	}
	
	// Marked as protected to prevent us from assuming it exists in each implementation's Start() method. Call the base method at minimum.
	protected virtual void Start()
	{
		if( m_PendingPurchases == null )
			m_PendingPurchases = new List<PendingPurchase>();
		
		
		// Restores the purchases written by SavePendingPurchasesToDisk, so they can be retried
		// after a restart.
		string sPendingPurchases = PlayerPrefs.GetString( "pendingPurchases", string.Empty );
		if( !string.IsNullOrEmpty( sPendingPurchases ) )
		{
			System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(PendingPurchase[] ));
			System.IO.StringReader reader = new System.IO.StringReader(sPendingPurchases);
			System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
			// No DTD and no resolver, so the stored text cannot pull in DTDs or external resources
			// while it is parsed.
			settings.ProhibitDtd = true;
			settings.XmlResolver = null;
			System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(reader, settings);
			PendingPurchase[] pendingPurchases = (PendingPurchase[])serializer.Deserialize(xmlReader);
			m_PendingPurchases.AddRange(pendingPurchases);
		}
	}
	
	public PendingPurchase getCurrentPurchase()
	{
		return m_CurrPurchase == null ? m_LastPurchase : m_CurrPurchase;
	}
	
	public bool PurchaseInProgress
	{
		get { return m_CurrPurchase != null; }
	}
	
	public void SetProductDataCallback( ProductListCallback callback )
	{ m_GetProductDataCallback = callback; }
	
	public virtual bool GetProductData( List< string > productids )
	{
		return false;
	}
	
	public int IncompletePurchaseCount
	{ get { return m_PendingPurchases != null ? m_PendingPurchases.Count : 0; } }
	
	public void SetIncompletePurchaseFinishedCallback( IncompletePurchaseCompletionCallback callback )
	{ m_IncompletePurchaseCompletionCallback = callback; }
	
	//Returns true if there's an incomplete purchase.
	public bool ProcessIncompletePurchase()
	{
		//Don't do anything if there's a current purchase in progress.
		if( m_CurrPurchase != null )
			return false;
		
		if( m_PendingPurchases != null && m_PendingPurchases.Count > 0 )
		{
			// The oldest entry goes first. A clone is used so that changes to the current purchase
			// never alter the stored entry.
			m_LastPurchase = m_CurrPurchase = m_PendingPurchases[ 0 ].Clone();
			
			TFServerOp op = Multiplayer.Multiplayer.VerifyAndAwardPurchase( Singleton<SessionManager>.Instance.theSession,
				getStoreId(),
				m_CurrPurchase.m_ProductID,
				m_CurrPurchase.m_PackageID,
				m_CurrPurchase.m_OfferID,
				m_CurrPurchase.m_Receipt,
				m_CurrPurchase.m_Signature,
				false,
				m_CurrPurchase.m_AnalyticsId,
				m_CurrPurchase.m_CurrencyLocal,
				m_CurrPurchase.m_AmountLocal,
				m_CurrPurchase.m_AmountUsd,
				delegate( bool success, Dictionary< string, object > dict )
				{
					// This only records the result under the lock; Update handles it on a later
					// frame.
					lock( m_IPLock )
				{
					m_IPResponseSuccess = success;
					m_IPResponseDict = dict;
					m_IPHaveResponse = true;
				}
			} );
			
			Singleton<ICMultiplayer>.Instance.BlockTillMessage( ICMPMessageType.VERIFY_AND_AWARD_PURCHASE, null, op );
			op.Execute();
			
			return true;
		}
		
		return false;
	}
	
	private void IPHandleVerifyAndAwardPurchaseResponse( bool success, Dictionary< string, object > dict )
	{
		// Falls back to the last purchase when the current one was already cleared.
		if( m_CurrPurchase == null )
		{
			if( m_LastPurchase != null )
				m_CurrPurchase = m_LastPurchase;
			else
				return;
		}
		
		string sOfferID = m_CurrPurchase.m_OfferID;
		string sPackageID = m_CurrPurchase.m_PackageID;
		string sTransactionID = m_CurrPurchase.m_TransactionID;
		
		object resultObj ="";
		// A missing reply or a reply with no "result" key counts as CommsError.
		if( dict == null || !dict.TryGetValue( "result", out resultObj ) )
			resultObj = "CommsError";
		
		//Return value
		bool bWasProcessed = false;
		
		string sResult = resultObj as string;
		// On CommsError, retry or an unknown result the entry stays saved for the next call. Only
		// "rejected" and "okay" remove it, and only "okay" reports it as processed.
		switch( sResult )
		{
			case "CommsError" :
				//Try again lata.
				break;
			case "retry":
				//Try again lata.
				break;
			case "rejected":
				//Terminal failure. Indentify what to do about it.
				RemoveAndDestroyCurrentPendingPurchase();
				break;
			case "okay":
				//Yay!
				bWasProcessed = true;
				//Now remove & destroy the current pending purchase.
				RemoveAndDestroyCurrentPendingPurchase();
				break;
		}
		
		// Cleared in every case, so the next ProcessIncompletePurchase is not blocked.
		m_CurrPurchase = null;
		
		if( m_IncompletePurchaseCompletionCallback != null )
			m_IncompletePurchaseCompletionCallback( bWasProcessed, sPackageID, sOfferID, sTransactionID );
	}
	
	//Set a callback for unverified purchase completion.
	public void SetPurchaseProductUnverifiedCallback( PurchaseProductCallback cb )
	{ m_PurchaseProductUnverifiedCallback = cb; }
	
	//Set a callback for purchase completion.
	public void SetPurchaseProductCallback( PurchaseProductCallback cb )
	{ m_PurchaseProductCallback = cb; }
	
	//Purchase a product
	public bool PurchaseProduct( string productID, string packageID, string offerID = "" , KFFIAPProduct productDetails = null, string analyticsTransactionId = "" ) 
	{
		if(m_CurrPurchase != null)
		{
			return false;
		}
		
		if( m_PurchaseProductCallback == null )
		{
			// If no callback, we are pretty screwed so just return. 
			return false;
		}
		
		// A new purchase is refused while any unconfirmed purchase remains; those must be
		// processed first.
		if(m_PendingPurchases.Count > 0)
		{
			return false;
		}
		
		string currencyCode = string.Empty;
		int priceInCents = 0;
		int priceInCentsUsd = 0;
		
		if (productDetails != null)
		{
			currencyCode = productDetails.currencyCode;
			priceInCents = productDetails.priceInCents;
			priceInCentsUsd = productDetails.priceInCentsUsd;
		}
		
		// Receipt, signature and transaction ID stay empty until the store reports the payment in
		// VerifyAndAwardPurchase.
		m_LastPurchase = m_CurrPurchase = new PendingPurchase(
			productID, packageID, offerID
			, string.Empty
			, string.Empty
			, string.Empty
			, currencyCode
			, priceInCents
			, priceInCentsUsd
			, analyticsTransactionId
			);
		
		if( shouldUseTestStore() ) 
		{
			StartCoroutine(DelayBeforeSimulatingPurchase(packageID));
			return true;
		}
		
		if ( !_PlatformPurchaseProduct( productID, packageID, offerID ) )
		{
			// m_LastPurchase still holds this purchase after the platform refuses it.
			m_CurrPurchase = null;
			return false;
		}
		return true;	
	}
	
	//Called to check if blocking purchase operation is in progress.
	public bool IsBusy()
	{
		return _PlatformIsBusy();
	}
	
	//Processes a purchase cancellation.  Call this from your derived class.
	protected void OnPurchaseCancelled( string sError )
	{
		// The purchase is cleared before the callback runs, so the callback can start a new one.
		// With no purchase, the callback gets empty IDs.
		PendingPurchase purchase = m_CurrPurchase;
		m_CurrPurchase = null;
		if(m_PurchaseProductCallback != null)
		{
			if(purchase == null)
			{
				m_PurchaseProductCallback(TransactionResultType.Canceled, "", "", "", null, null, true);
			}
			else
			{
				m_PurchaseProductCallback(TransactionResultType.Canceled, purchase.m_PackageID, purchase.m_OfferID, purchase.m_ProductID, purchase.m_TransactionID, purchase.m_AnalyticsId, true);
			}
		}
	}
	
	//Processes a purchase failure.  Call this from your derived class.
	protected void OnPurchaseFailed( string sError = "" )
	{
		PendingPurchase purchase = m_CurrPurchase;
		m_CurrPurchase = null;
		if(m_PurchaseProductCallback != null)
		{
			if(purchase == null)
			{
				m_PurchaseProductCallback(TransactionResultType.Failure, "", "", "", null, null, true);
			}
			else
			{
				m_PurchaseProductCallback(TransactionResultType.Failure, purchase.m_PackageID, purchase.m_OfferID, purchase.m_ProductID, purchase.m_TransactionID, purchase.m_AnalyticsId, true);
			}
		}
	}
	
	// You should proivde a default implementation of this function in KFFIAPManager.  But its virtual because you may need to do things to do the purchase.
	// Also, not all implmentions of the IAP plugin might exist for each platform (e.g. Ouya Store on Android).
	protected virtual bool _PlatformPurchaseProduct( string sProductID, string sPackageID, string sOfferID )
	{
		// For now.  Don't do anything, but return false meaning platform didn't purchase anything.  (We'd never get a completion)
		return false;
	}
	
	protected virtual void _PlatformConsumeProduct( string sProductID )
	{
		// For now.  let's not do anything
	}
	
	protected virtual bool _PlatformIsBusy()
	{
		// For now.  Don't do anything, but return false meaning platform isn't busy.  (We'd never be busy)
		return false;
	}
	
	protected void VerifyAndAwardPurchase( string sPurchaseDataOrReceipt, string sTransactionID, string sSignature )
	{
		if( m_CurrPurchase == null )
		{
			if( m_LastPurchase != null )
				m_CurrPurchase = m_LastPurchase;
			else
				return;
		}
		
		//Store off the receipt & signature some place safe.
		m_CurrPurchase.m_Receipt = sPurchaseDataOrReceipt;
		m_CurrPurchase.m_Signature = sSignature;
		m_CurrPurchase.m_TransactionID = sTransactionID;
		
		// Saved to disk before the server is asked, so a crash or restart leaves the receipt for
		// ProcessIncompletePurchase.
		m_PendingPurchases.Add( m_CurrPurchase.Clone() );
		SavePendingPurchasesToDisk();
		
		//Notify of unverified purchase completion.
		if( m_PurchaseProductUnverifiedCallback != null )
			m_PurchaseProductUnverifiedCallback( TransactionResultType.Succeeded,
			                                    m_CurrPurchase.m_PackageID,
			                                    m_CurrPurchase.m_OfferID,
			                                    m_CurrPurchase.m_ProductID,
			                                    m_CurrPurchase.m_TransactionID,
			                                    m_CurrPurchase.m_AnalyticsId,
			                                    true );
		
		TFServerOp op = Multiplayer.Multiplayer.VerifyAndAwardPurchase( Singleton<SessionManager>.Instance.theSession,
			getStoreId(),
			m_CurrPurchase.m_ProductID,
			m_CurrPurchase.m_PackageID,
			m_CurrPurchase.m_OfferID,
			sPurchaseDataOrReceipt,
			sSignature, 
			true,
			m_CurrPurchase.m_AnalyticsId,
			m_CurrPurchase.m_CurrencyLocal,
			m_CurrPurchase.m_AmountLocal,
			m_CurrPurchase.m_AmountUsd,
			VerifyAndAwardPurchaseCallback );
		
		Singleton<ICMultiplayer>.Instance.BlockTillMessage( ICMPMessageType.VERIFY_AND_AWARD_PURCHASE, null, op );
		op.Execute();
	}
	
	/// <summary>
	/// This only records the result under the lock; Update passes it to
	/// HandleVerifyAndAwardPurchaseResponse.
	/// </summary>
	private void VerifyAndAwardPurchaseCallback( bool success, Dictionary< string, object > dict )
	{
		lock( m_Lock )
		{
			m_ResponseSuccess = success;
			m_ResponseDict = dict;
			m_HaveResponse = true;
		}
	}
	
	private void HandleVerifyAndAwardPurchaseResponse( bool success, Dictionary< string, object > dict )
	{
		if( m_CurrPurchase == null )
		{
			if( m_LastPurchase != null )
				m_CurrPurchase = m_LastPurchase;
			else
				return;
		}
		
		string sOfferID = m_CurrPurchase.m_OfferID;
		string sPackageID = m_CurrPurchase.m_PackageID;
		string sProductID = m_CurrPurchase.m_ProductID;
		string sTransactionID = m_CurrPurchase.m_TransactionID;
		string sAnalyticsTransactionId = m_CurrPurchase.m_AnalyticsId;
		
		object resultObj ="";
		if( dict == null || !dict.TryGetValue( "result", out resultObj ) )
			resultObj = "CommsError";
		
		bool isCSPaymentAnalytics = true;
		object metrics;
		// A positive server_metrics sets the flag to false; 0, a negative value or a missing key
		// leaves it true.
		if( dict != null && dict.TryGetValue( "server_metrics", out metrics ) )
		{
			isCSPaymentAnalytics = Convert.ToInt32( metrics ) <= 0;
		}
		
		string sResult = resultObj as string;
		// CommsError, retry and unknown results keep the saved entry for
		// ProcessIncompletePurchase. Unknown results are reported as CommsError.
		switch( sResult )
		{
		case "CommsError" :
			//Try again lata.
			m_CurrPurchase = null;
			m_PurchaseProductCallback( TransactionResultType.CommsError, sPackageID, sOfferID, sProductID, sTransactionID, sAnalyticsTransactionId, isCSPaymentAnalytics );
			break;
		case "retry":
			//Try again lata.
			m_CurrPurchase = null;
			m_PurchaseProductCallback( TransactionResultType.Retry, sPackageID, sOfferID, sProductID, sTransactionID, sAnalyticsTransactionId, isCSPaymentAnalytics );
			break;
		case "rejected":
			//Terminal failure. Indentify what to do about it.
			RemoveAndDestroyCurrentPendingPurchase();
			m_PurchaseProductCallback( TransactionResultType.InvalidReceipt, sPackageID, sOfferID, sProductID, sTransactionID, sAnalyticsTransactionId, isCSPaymentAnalytics );
			break;
		case "okay":
			//Yay!
			//Now remove & destroy the current pending purchase.
			RemoveAndDestroyCurrentPendingPurchase();
			m_PurchaseProductCallback( TransactionResultType.Succeeded, sPackageID, sOfferID, sProductID, sTransactionID, sAnalyticsTransactionId, isCSPaymentAnalytics  );
			break;
		default:
			m_CurrPurchase = null;
			m_PurchaseProductCallback( TransactionResultType.CommsError, sPackageID, sOfferID, sProductID, sTransactionID, sAnalyticsTransactionId, isCSPaymentAnalytics  );
			break;
		}
	}
	
	private void RemoveAndDestroyCurrentPendingPurchase()
	{
		// Matches on receipt and removes only the first match. With no match the list is still
		// saved and the current purchase is still cleared.
		for(int i = 0; i < m_PendingPurchases.Count; i++)
		{
			PendingPurchase purchase = m_PendingPurchases[i];
			
			if(purchase.m_Receipt == m_CurrPurchase.m_Receipt)
			{
				m_PendingPurchases.RemoveAt(i);
				break;
			}
		}
		m_CurrPurchase = null;
		SavePendingPurchasesToDisk();
	}
	
	/// <summary>
	/// The whole list overwrites the previous save, and PlayerPrefs.Save writes it to disk at once.
	/// </summary>
	protected void SavePendingPurchasesToDisk()
	{
		System.IO.StringWriter writer = new System.IO.StringWriter();
		System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(PendingPurchase[] ));
		serializer.Serialize(writer, m_PendingPurchases.ToArray());
		PlayerPrefs.SetString("pendingPurchases", writer.ToString());
		PlayerPrefs.Save();
	}
	
	public virtual void Update()
	{
		// Each flag is reset before its handler runs, so a response is handled once. The handlers
		// and their callbacks run while the lock is held.
		lock( m_Lock )
		{
			if(m_HaveResponse)
			{
				m_HaveResponse = false;				
				HandleVerifyAndAwardPurchaseResponse( m_ResponseSuccess, m_ResponseDict );
				m_ResponseDict = null;
			}
		}
		
		lock( m_IPLock )
		{
			if(m_IPHaveResponse)
			{
				m_IPHaveResponse = false;				
				IPHandleVerifyAndAwardPurchaseResponse( m_IPResponseSuccess, m_IPResponseDict );
				m_IPResponseDict = null;
			}
		}
	}
	
	IEnumerator DelayBeforeSimulatingPurchase(string sPackageID)
	{
		// Waits one frame, so PurchaseProduct returns before the simulated result arrives.
		yield return null;
		// These aren't verified, these come from statically created StoreDataManager packages when it's not able to get 
		// any data from the server 
		StoreData currencyData = StoreDataManager.Instance.GetData(sPackageID, true);
		if(currencyData != null) 
		{
			this.VerifyAndAwardPurchase( "originalJson",
			                            "orderId",
			                            "signature" );
		}
		else
		{
			this.OnPurchaseFailed("Invalid product ID");
		}
	}
	
#endregion
	
}
