using UnityEngine;
using System;
using System.Net;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using Debug = System.Diagnostics.Debug;
using System.Net.Security;

public partial class ICMultiplayer : Singleton<ICMultiplayer>
{
	private Dictionary<ICMPMessageType, MethodInfo> mCommMessageHandlers;
	private Multiplayer.ResponseFlag mResponseFlag;
	private States state;
	private bool mUserChannelReady;
	private const string SERVER_CERTIFICATE_DOMAIN = "*.gameapi.example";
	private const string SERVER_CERTIFICATE_CN = "CN=*.gameapi.example";
	private const string CA_CERTIFICATE_CN = "CN=Starfield Services Root Certificate Authority - G2";
	private const uint CERTIFICATE_EXPIRED_STATUSFLAGS = 131073u;
	private OnShouldUnblockUI blockedCallback;
	private TFServerOp blockedOp;
	public const int MAX_OPPONENT_COUNT = 3;
	public static PVPTournamentEntry lastActiveTournamentEntry;
	public static WPTournamentPlayerData lastTournamentPlayerData;
	public static WPBattleReward lastPVPBattleReward;
	private const string matchChannelPrefix = "pvpmatch_";
	private bool processPendingAckNotifications;
	private Dictionary<string, NotificationCreateFn> _notificationCreateDict;
	public ulong broadcastLastTimestamp;
	public bool RankToastDisabled;
	public Dictionary<int, string> ErrorCodes = new Dictionary<int, string>();
	private readonly CertificateInfo[] PINNED_CERTIFICATE_INFO = new CertificateInfo[] {
		new CertificateInfo("3082010A0282010100C492650C7E715616E88FBFCE8672CA316E90E65B05604C0751DBD005FC4C0962C66B643E7B60B8A1A36860BF051418A40C486F049F204531CF89EDF1A1517916FBAD6BF2D04E8B19F649C9DD675DCE75CD4A11ACF9D1AE494381CC1BE702F56D57055E1F32BAAD83B480A00C547FDE5C5468F745178447F318D202AA2FBCBA1E57605E3386BD9C6670CA86C3E6BC514C9A08C943C5C1F3B549E181EBC89F53E3F871365955B896EB4337407F0AD5659691F671F93024D27364D98FF395D178665BCA96D557DC8BD2C97C50DFD85EE05F6492605785C68FB42F98DFF4C2853EEB3B0E8EFAF2DC4D8CE085A2702D5CE931B887D81C1F39E20E29C84CDCD554949B0203010001",
			"3082010A0282010100BF716208F1FA5934F71BC918A3F7804958E9228313A6C52043013B84F1E685499F27EAF6841B4EA0B4DB7098C73201B1053E074EEEF4FA4F2F593022E7AB19566BE28007FCF316758039517BE5F935B6744EA98D8213E4B63FA90383FAA2BE8A156A7FDE0BC3B6191405CAEAC3A804943B467C320DF3006622C88D696D368C1118B7D3B21C60B438FA028CCED3DD4607DE0A3EEB5D7CC87CFBB02B53A4926269512505611A44818C2CA9439623DFAC3A819A0E29C51CA9E95D1EB69E9E300A39CEF18880FB4B5DCC32EC85624325340256270191B43B702A3F6EB1E89C88017D9FD4F9DB536D609DBF2CE758ABB85F46FCCEC41B033C09EB49315C6946B3E0470203010001")
	};
	private ICMPMessageType blockedTillMessage = ICMPMessageType.NONE;
	public bool allowMessageProcessing = true;
	private Dictionary<ICMPMessageType, ICMessageResponse> messageResponses = new Dictionary<ICMPMessageType, ICMessageResponse>();
	private Dictionary<ICMPMessageType, OnMessageReceived> messageHandlers = new Dictionary<ICMPMessageType, OnMessageReceived>();
	private object currencyLock = new object();
	private object posterLock = new object();
	private object tokenLock = new object();
	private List<string> pendingAckNotifyIds = new List<string>();
	private List<WPNotification> _notifications = new List<WPNotification>();
	public DateTime PlayerFactionLastUpdatedTime = default(DateTime);

	[CommMessageHandler(ICMPMessageType.GRANT_VIDEO_REWARD)]
	private void GrantVideoReward( ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode;
		if( errorCode == 0)
		{
			Dictionary<string, object> responseData = (Dictionary<string, object>)dataEnumerator.Current;
		}
		LORNETIASingleton<WPAdsManager>.Instance.GrantVideoRewardCallback();
	}

	/// <summary>
	/// / IAPs
	/// </summary>
	public event Action<string, OffersData, string> onVerifyAndAwardPurchase;

	/// <summary>
	/// / IAPs
	/// </summary>
	[CommMessageHandler(ICMPMessageType.VERIFY_AND_AWARD_PURCHASE)]
	private void VerifyAndAwardPurchase(ICMPMessageType message, List<object>.Enumerator dataEnumerator)
	{
		int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(message).errorCode;
		if(errorCode == 0)
		{
			Dictionary<string, object> confirmResponse  = (Dictionary<string, object>)dataEnumerator.Current;
			KFFIAPManager.PendingPurchase purchase = LORNETIASingleton<KFFIAPManager>.Instance.getCurrentPurchase();

			// The stock decrement uses an empty id when there is no pending purchase, while the
			// event receives a null offer id and null offer data.
			String offerId = purchase == null ? string.Empty : purchase.m_OfferID;
			String gsOfferId = purchase == null ? null : purchase.m_OfferID;
			OffersData offerData = gsOfferId == null ? null : OffersDataManager.Instance.GetData(gsOfferId, true);
			String WPTransactionID = purchase == null ? null : purchase.m_TransactionID;
			String analyticsId = purchase == null ? null : purchase.m_AnalyticsId;

			// An extra element after the confirmation overrides the analytics id and is written
			// back to the pending purchase.
			if( dataEnumerator.MoveNext())
			{
				analyticsId = dataEnumerator.Current.ToString();
				if( purchase != null)
				{
					purchase.m_AnalyticsId = analyticsId;
				}
			}

			OffersDataManager.Instance.DecrementStock( offerId );

			PlayerInfoScript playerInfoScript = Singleton<PlayerInfoScript>.Instance;

			if (onVerifyAndAwardPurchase != null)
			{
				onVerifyAndAwardPurchase(gsOfferId, offerData, analyticsId);
			}
		}
	}

	public static void Reset() {
		// This is static, so it resets the session token for every user of the class, not just one
		// instance.
		sessionToken = string.Empty;
		sessionTokenTime = 0;
	}

	private void Awake(){
		// The server's client lives through scene loads, with its pending replies and blocks.
		DontDestroyOnLoad(gameObject);
		BuildMessageProcessingMap();
		InitSslPinning();
	}


	private void BuildMessageProcessingMap(){
		mCommMessageHandlers = new Dictionary<ICMPMessageType, MethodInfo>();

		// Scan through the methods and find ones with the CommMessageHandler attribute
		// when one is found, add the handlers messages to the processing map
		foreach (var method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			// A method is only registered when it carries CommMessageHandler and takes exactly
			// (ICMPMessageType, List<object>.Enumerator); methods with any other signature are
			// skipped without notice.
			if (!Attribute.IsDefined(method, typeof(CommMessageHandler)))
			{
				continue;
			}

			var attribs = (CommMessageHandler[])method.GetCustomAttributes(typeof(CommMessageHandler), true);
			var parameters = method.GetParameters();
			if( parameters.Length != 2 || parameters[0].ParameterType != typeof(ICMPMessageType) || parameters[1].ParameterType != typeof(List<object>.Enumerator)) {
				continue;
			}

			// register each message type to process in the mapping
			foreach (var attribute in attribs) {
				foreach (var messageType in attribute.messageTypes) {
					// The first method found for a message type wins; later duplicates are
					// ignored, and the order in which reflection returns methods decides which one
					// that is.
					if( mCommMessageHandlers.ContainsKey(messageType)) {
						continue;
					}
					mCommMessageHandlers.Add(messageType, method);
				}
			}
		}
	}


	private void InitSslPinning()
	{
		// Assign the validation callback method
		ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
	}

	private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
	{
		// check if the certificate is null
		if (certificate == null)
		{
			return false;
		}

		// check the standard certificate info, if the protocol itself
		// thinks it is not a valid certificate, then we consider it is not
		var validSsl = sslPolicyErrors == SslPolicyErrors.None;

		// ignore all certificates that are not webserver certificates
		if (!certificate.GetName().Contains(SERVER_CERTIFICATE_CN))
		{
			return validSsl;
		}

		// compare the certificate we receive from the web server with
		// our pinned certificates
		for (var i = 0; i < PINNED_CERTIFICATE_INFO.Length; ++i)
		{
			var certInfo = PINNED_CERTIFICATE_INFO[i];
			// The server certificate is accepted when any pinned entry passes the check; with no
			// pinned entries every matching server certificate would be rejected.
			if (IsValidPinnedCertificate(certInfo, certificate, chain, sslPolicyErrors))
			{
				return true;
			}
		}

		// no match of any kind, return false
		return false;
	}

	private bool IsValidPinnedCertificate(
		ICMultiplayer.CertificateInfo pinnedCertInfo,
		X509Certificate certificate,
		X509Chain chain,
		SslPolicyErrors sslPolicyErrors)
	{
		if (certificate == null)
		{
			return false;
		}

		// The certificate must carry the pinned key and chain up to the pinned authority's key.
		return sslPolicyErrors == SslPolicyErrors.None
			&& certificate.GetPublicKeyString() == pinnedCertInfo.PublicKey
			&& FindValidCertCA(chain, pinnedCertInfo.CAPublicKey) != null;
	}

	// searches the chain until it finds the valid and known CA certificate
	private X509Certificate FindValidCertCA(X509Chain chain, string caPublicKey) {
		var chainInfo = chain.ChainElements;
		foreach( X509ChainElement item in chainInfo) {
            var cert = item.Certificate;
			string currentCAPublicKey = cert.GetPublicKeyString();

			// we only want cert chain to verify the root/public key
			if( ! cert.GetName().Contains(CA_CERTIFICATE_CN)) {
				continue;
			}

			// compare the parsed pvt/pub key provided in X509Certificate2 against the known publicKey and return the value (of that specific certificate chainElement)
			if(currentCAPublicKey.Equals( caPublicKey))
			{
				return cert;
			}

			return null;	// if we have a match, we would have returned above, so exit now
		}
		return null;
	}

	public void DestroyDerived() {
		mHandlers = new Queue<MultiplayerCallback>();
		Destroy ();
	}


	public bool IsUserChannelReady { get { return mUserChannelReady; } }
	public void UserChannelReady (string result) {
		// The table is rebuilt whenever the user channel reports ready; clearing it first keeps
		// Add from throwing on duplicate keys when the channel reconnects.
		mUserChannelReady = true;
		ErrorCodes.Clear ();
		ErrorCodes.Add (-1, "Player not found!");
		ErrorCodes.Add (-2, "Player Building not found!");
		ErrorCodes.Add (-3, "Player Building already under upgrade/demolision!");
		ErrorCodes.Add (-4, "Already upgrading/creating maximum allowed at a time!");
		ErrorCodes.Add (-5, "Building blueprint not found!");
		ErrorCodes.Add (-6, "Not enough Supply!");
		ErrorCodes.Add (-7, "Not enough Product!");
		ErrorCodes.Add (-8, "Not enough Dirty Cash!");
		ErrorCodes.Add (-9, "Not enough Clean Cash!");
		ErrorCodes.Add (-10, "Not enough Credit Cards!");
		ErrorCodes.Add (-11, "Not enough resources!");
		ErrorCodes.Add (-12, "Required Building not of correct level!");
		ErrorCodes.Add (-13, "Player Building currently converting or ready to collect!");
		ErrorCodes.Add (-14, "Player Building is not conversion type!");
		ErrorCodes.Add (-15, "Player Building currently converting or already collected!");
		ErrorCodes.Add (-16, "Alliance already exists!");
		ErrorCodes.Add (-17, "Failed to create Alliance!");
		ErrorCodes.Add (-18, "Alliance not found!");
		ErrorCodes.Add (-19, "You are already the leader!");
		ErrorCodes.Add (-20, "You do not have permissions! Check the Ranks section for permissions by rank!");
		ErrorCodes.Add (-21, "You are not the current owner!");
		ErrorCodes.Add (-22, "You must be at least one rank higher than the target player to promote!");
		ErrorCodes.Add (-23, "You cannot promote to a rank higher than or equal to yours!");
		ErrorCodes.Add (-24, "Alliance not open for enrollment, please apply to join!");
		ErrorCodes.Add (-25, "Alliance is full!");
		ErrorCodes.Add (-26, "Alliance open for enrollment, please join directly!");
		ErrorCodes.Add (-27, "Cannot kick yourself!");
		ErrorCodes.Add (-28, "Alliance item not found in blueprints!");
		ErrorCodes.Add (-29, "Alliance does not have enough funds!");
		ErrorCodes.Add (-30, "You do not have enough Alliance Points!");
		ErrorCodes.Add (-31, "Your help data could not be loaded!");
		ErrorCodes.Add (-32, "A help job record already exists!");
		ErrorCodes.Add (-33, "Help job record not found!");
		ErrorCodes.Add (-34, "Invalid input!");
		ErrorCodes.Add (-35, "Already Purchased!");
		ErrorCodes.Add (-36, "Name already taken!");
		ErrorCodes.Add (-37, "Already part of another alliance!");
		ErrorCodes.Add (-38, "Cannot kick the Leader!");
		ErrorCodes.Add (-39, "Leader cannot leave! You may disband the alliance or transfer leadership!");
		ErrorCodes.Add (-40, "Mail not found!");
		ErrorCodes.Add (-41, "Speed Up cannot be applied!");
		ErrorCodes.Add (-42, "Not enough Speed Up items to use!");
		ErrorCodes.Add (-43, "Alliance Name already in use!");
		ErrorCodes.Add (-44, "Player name invalid");
		ErrorCodes.Add (-45, "Syndicate Logo Not Found");
		ErrorCodes.Add (-46, "Syndicate Logo Cost Not Found");
		ErrorCodes.Add (-50, "Player research not found!");
		ErrorCodes.Add (-51, "Research is already in progress!");
		ErrorCodes.Add (-52, "Not enough researches available!");
		ErrorCodes.Add (-60, "Name already taken, but an alternate name was found.");
		ErrorCodes.Add(-2000, "Tournament expired or doesn't exist."); // Tournament start time has expired and the battle could not be created
		ErrorCodes.Add(-2010, "Invalid opponent."); // Opponent does not exist in the tournament
		ErrorCodes.Add(-2020, "Invalid battle."); // Battle data could not be loaded.  The battle doesn't exist
		ErrorCodes.Add(-2030, "Invalid battle state."); // Battle state is wrong for requested operation.  i.e. battle already started or ended.  No version could be found for the battle
		ErrorCodes.Add(-2040, "Match in progress."); // Match is already in progress, so you cannot start the next one until current match ends
		ErrorCodes.Add(-2050, "Match cancelled."); // An opponent forfeited and the match is cancelled
		ErrorCodes.Add(-2055, "Opponent is shielded."); // When trying to start an opponent match
		ErrorCodes.Add(-2058, "Opponent version mismatch."); // Opponents versions don't match when starting an opponent match
		ErrorCodes.Add(-2060, "No Gacha Results."); // No Gachapon results to decrement
		ErrorCodes.Add(-2070, "User Resource not found."); // User does not have a resource with the specified resourceId
		ErrorCodes.Add(-2080, "Currency mismatch, can't convert or can't find currency type."); // Does not have enough Currency A of user's to convert to Currency B
		ErrorCodes.Add(-2090, "Insufficient Funds to buy or convert."); // Insufficient Currency A of the user's to buy Currency B
		ErrorCodes.Add(-2100, "Invalid currency conversion."); // Cannot convert from Currency A to Currency B b/c these currencies are invalid in the game economy.  Double check the information provided.
	}

	public static string TranslateErrorCode(int errorCode) {
		Dictionary<int, string> codes = Singleton<ICMultiplayer>.Instance.ErrorCodes;
		// Codes missing from the table fall back to the WhiplashErrorCode enum name and then to
		// the plain number, so the result is never null; for example, an unmapped -9999 with no
		// enum member comes back as "-9999".
		if(codes.ContainsKey( errorCode))
		{
			return codes[errorCode];
		}
		
		// check for cases where we can rectify the error code into a valid lookup name
		string name = Enum.GetName( typeof(WhiplashErrorCode), errorCode);
		if( name == null) {
			name = errorCode.ToString();
		}
		return name;
	}

	public static void AddMultiplayerCallback(MessageCallback callback, List<object> data, bool success)  {
		MultiplayerCallback multiCallback = new MultiplayerCallback();
		multiCallback.mCallback = callback;
		multiCallback.mData = data;
		multiCallback.mSuccess = success;
		// The stack trace is captured when the callback is queued, because by the time Update runs
		// it, the calling context is gone.
		multiCallback.mClientCallStack = Environment.StackTrace;

		mHandlers.Enqueue( multiCallback);
	}

	public static void AddResponseCallback( ResponseCallback callback) {
		mResponseCallbacks.Enqueue(callback);
	}

	private void ProcessResponseCallbacks() {
		// Callbacks queued while this loop runs are handled in the same pass, because the loop
		// checks the count again each time.
		while (mResponseCallbacks.Count > 0) {
			ResponseCallback dataHandler = mResponseCallbacks.Dequeue();
			if (dataHandler != null) {
				dataHandler();
			}
		}
	}

	private void ProcessMultiplayerCallbacks() {
		while (mHandlers.Count > 0)
		{
			MultiplayerCallback multiCallback = mHandlers.Dequeue();
			if (multiCallback.mData == null) // It's not a list of messages and responses.  It's either just a success result or just an error message
				{
					if (multiCallback.mCallback != null)
					{
						multiCallback.mCallback(multiCallback.mSuccess, null);
					}
			} else {
				var multipleMessagesIter = multiCallback.mData.GetEnumerator();

				if( !multipleMessagesIter.MoveNext()) {
					if (multiCallback.mCallback != null)
					{
						multiCallback.mCallback(multiCallback.mSuccess, null);
					}
				}
				// When the list is empty MoveNext returns false and Current is the default null,
				// so this test fails and the callback has already been called once just above.
				if (multipleMessagesIter.Current is ICollection)
				{
					// If response after server request has the callback data, if it exists, send it in a callback so it can be used
					if (multiCallback.mCallback != null)
					{
						// The CALLBACK_DATA handler is installed before the loop so that a
						// callback-data message anywhere in the batch reaches the caller with its
						// dictionary, and it is cleared after the loop so it never outlives this
						// batch.
						SetMessageHandler(ICMPMessageType.CALLBACK_DATA, ((ICMPMessageType messType, List<object>.Enumerator listEnumarator) =>
							{
								var callbackData = (Dictionary<string, object>)listEnumarator.Current;
								int errCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(messType).errorCode;
		        				multiCallback.mCallback(multiCallback.mSuccess && errCode >= 0, callbackData);
								// Nulling the callback here also stops the final success call
								// after the loop, so a batch that carries callback data calls back
								// exactly once.
								multiCallback.mCallback = null;	// don't send it on any subsequent messages, if callback is null, nothing happens
								return true;
							}));
							// Should only have one message with callback data
					}

					// Any message in the batch with a negative error code turns the overall result
					// false, even when the transport reported success.
					bool success = multiCallback.mSuccess;
					do
					{
						var message = (List<object>)multipleMessagesIter.Current;
						var messageItr = message.GetEnumerator();

						// Each message is a list whose first element is the message type and whose
						// following elements are its payload; the handler receives the enumerator
						// already positioned on the first payload element.
						messageItr.MoveNext();
						var messageType = (ICMPMessageType)Convert.ToInt32(messageItr.Current);

						messageItr.MoveNext();
						// Update Messages Handler will find appropriate handler and update accordingly
						UpdateMessagesHandler( messageType, messageItr, null);

						int errorCode = Singleton<ICMultiplayer>.Instance.GetMessageResponse(messageType).errorCode;
						if (errorCode < 0)
						{
							success = false;
						}
					}while (multipleMessagesIter.MoveNext());

					SetMessageHandler(ICMPMessageType.CALLBACK_DATA, null);

					if (multiCallback.mCallback != null)
					{
						multiCallback.mCallback(success, null);
					}
				}
			}
		}
	}

	public bool subscribedPlayerChannel = false;
	private void SetupPlayerChannel() {
		if( PubNubManager.Instance == null || ! PubNubManager.Instance.Initialized) {
			return;
		}
		
		// The flag is set before subscribing so that Update does not subscribe again every frame;
		// it stays false while PubNub is not initialized, so the setup is tried again on later
		// frames.
		subscribedPlayerChannel = true;
		PubNubManager.Instance.ChangeUUID( Singleton<SessionManager>.Instance.PlayerID);

		string playerChannel = "user_" + Singleton<SessionManager>.Instance.PlayerID;

		// Subscribe to private channel for player
		PubNubManager.Instance.Subscribe( playerChannel, UpdateMessagesHandler, UserChannelReady, 0d, null);
	}

	// Process the messages that are available and route them to their handlers
	void Update()
	{
		if( ! subscribedPlayerChannel && Singleton<SessionManager>.Instance.IsReady()) {
			SetupPlayerChannel();
		}

		ProcessMultiplayerCallbacks();
		ProcessResponseCallbacks();

		// Process block
		if (blockedTillMessage != ICMPMessageType.NONE && allowMessageProcessing && (!Singleton<ICDisconnectIndicator>.Instance.IsShowing()) && blockedOp.Completed())
		{
			if (blockedOp.Succeeded())
			{
				// A successful operation ends the block through the coroutine after one second,
				// with the unblock callback kept.
				EndBlock(false, 1f);
			}
			else
			{
				if (blockedOp.ShouldAutoRetry())
				{
					// Marking the operation not completed before the retry stops the next frames
					// from seeing it as finished and starting more retries.
					blockedOp.SetNotCompleted();
					// The retry is scheduled with a one-second argument, and the UI stays blocked
					// while it runs.
					StartCoroutine(AutoRetryCoroutine(blockedOp, 1));
				}
				else
				{
					// The operation is copied into a local because the retry lambda runs later,
					// after blockedOp may have been cleared or replaced by another block.
					var currBlockedOp = blockedOp;
					Singleton<ICWaitIndicator>.Instance.Hide(true);
					Singleton<ICDisconnectIndicator>.Instance.Show(currBlockedOp, () => {
							// The retry action runs the same operation again and shows the wait
							// indicator, so the block remains active until that run completes.
							currBlockedOp.Execute();
							Singleton<ICWaitIndicator>.Instance.Show();
						});
				}
			}
		}

		LORNETIAHttpHealthMonitor.Update();
	}

	public bool IsBlocked()
	{
		return (blockedTillMessage != ICMPMessageType.NONE);
	}

	public void BlockTillMessage(ICMPMessageType blockMessage, OnShouldUnblockUI callback, TFServerOp serverOp)
	{
		// Any earlier block is ended without its callback first, so only one operation blocks the
		// screen at a time.
		EndBlock(true);
		
		
		blockedTillMessage = blockMessage;
		blockedCallback = callback;
		blockedOp = serverOp;
		if (blockedOp != null)
		{
			blockedOp.SetBlocking();
		}

		Singleton<ICWaitIndicator>.Instance.Show();
	}


	public void ForceEndBlockTillMessage()
	{
		EndBlock(true);
		// This ends the block at once without its callback and also closes any disconnect dialog
		// that is showing.
		Singleton<ICDisconnectIndicator>.Instance.Hide();
	}
	
	EndBlockInfo lastEndingBlockInfo;
	private void EndBlock(bool ignoreBlockedCallback = false, float delaySecs = 0)
	{
		if (blockedTillMessage != ICMPMessageType.NONE)
		{
			// Only an immediate end that skips the callback clears synchronously; every other case
			// goes through the coroutine, which receives the current message and operation so a
			// later block cannot change what it ends.
			if (ignoreBlockedCallback && delaySecs <= 0)
			{
				ClearBlock();
				return;
			}
			
			StartCoroutine(EndBlockCoroutine(blockedTillMessage, blockedOp, ignoreBlockedCallback, delaySecs));
		}
	} // End EndBlock()
	
	
	private void ClearBlock()
	{
		// Clearing is idempotent; calling it with no active block leaves the indicator untouched.
		if (blockedTillMessage != ICMPMessageType.NONE)
		{
			blockedTillMessage = ICMPMessageType.NONE;
			blockedCallback = null;
			blockedOp = null;
			// Hide the blocking thing here
			Singleton<ICWaitIndicator>.Instance.Hide(true);
		}
	} // End ClearBlock()
}
