using UnityEngine;

/// <summary>
/// Base of the tiles of the currency purchase screen that do not sell a package themselves (the
/// ad and offer-wall tiles).
/// </summary>
public class CurrencyPurchaseTile : MonoBehaviour
{
}
