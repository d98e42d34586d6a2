/// <summary>
/// Which side a player in a match is on, as an index into the match's players: User (0, also
/// called Owner) and Opponent (1). It converts to and from that index, so later slots of a tag
/// or multi-man match are (PlayerType)2 and up.
/// </summary>
public struct PlayerType
{
	public static readonly PlayerType User = new PlayerType(0);

	public static readonly PlayerType Opponent = new PlayerType(1);

	/// <summary>
	/// The side that owns a thing on the board; the same index as User.
	/// </summary>
	public static readonly PlayerType Owner = new PlayerType(0);

	private readonly int mValue;

	private PlayerType(int value)
	{
		mValue = value;
	}

	public int IntValue
	{
		get { return mValue; }
	}

	public static implicit operator int(PlayerType type)
	{
		return type.mValue;
	}

	public static explicit operator PlayerType(int value)
	{
		return new PlayerType(value);
	}

	/// <summary>
	/// The other side of a one-on-one: Opponent for User, User for any other side.
	/// </summary>
	public static PlayerType operator !(PlayerType type)
	{
		return type.mValue == User.mValue ? Opponent : User;
	}

	public static bool operator ==(PlayerType a, PlayerType b)
	{
		return a.mValue == b.mValue;
	}

	public static bool operator !=(PlayerType a, PlayerType b)
	{
		return a.mValue != b.mValue;
	}

	public override bool Equals(object obj)
	{
		return obj is PlayerType && ((PlayerType)obj).mValue == mValue;
	}

	public override int GetHashCode()
	{
		return mValue;
	}

	/// <summary>
	/// "User", "Opponent", or the index for later slots.
	/// </summary>
	public override string ToString()
	{
		switch (mValue)
		{
			case 0: return "User";
			case 1: return "Opponent";
		}
		return mValue.ToString();
	}
}
