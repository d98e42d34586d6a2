using UnityEngine;

public partial class NormalCurrencyData : CurrencyData {
}
