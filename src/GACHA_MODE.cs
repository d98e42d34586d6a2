/// <summary>
/// The gacha scene's modes under their older upper-case names. GACHA_SINGLE is an opening of packs
/// revealed by tapping (GachaModeEnum.Gacha), the mode in which the touch effects follow the taps.
/// </summary>
public static class GACHA_MODE
{
	public const GachaModeEnum GACHA_SINGLE = GachaModeEnum.Gacha;
}
