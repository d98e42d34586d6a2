namespace Cymetec
{
	/// <summary>
	/// The install attribution service's settings: the app's token and the event tokens under
	/// which the game's tracked events are attributed.
	/// </summary>
	public static class AttributionWrapper
	{
		/// <summary>
		/// The tokens of one platform, read only.
		/// </summary>
		public class Config
		{
			public Config(string appToken, string setPropsToken, string setUserIdToken, string generalRevenueToken, string loginToken, string levelUpToken)
			{
				AppToken = appToken;
				SetPropsToken = setPropsToken;
				SetUserIdToken = setUserIdToken;
				GeneralRevenueToken = generalRevenueToken;
				LoginToken = loginToken;
				LevelUpToken = levelUpToken;
			}

			public string AppToken { get; private set; }

			/// <summary>
			/// Token of the event that sets the player's properties.
			/// </summary>
			public string SetPropsToken { get; private set; }

			/// <summary>
			/// Token of the event that sets the player's user ID.
			/// </summary>
			public string SetUserIdToken { get; private set; }

			/// <summary>
			/// Token of the real-money payment event.
			/// </summary>
			public string GeneralRevenueToken { get; private set; }

			public string LoginToken { get; private set; }

			public string LevelUpToken { get; private set; }
		}
	}
}
