/*
 * Reformats a store price for every language except English by splitting it into a currency symbol
 * and a digit run, then placing both into a localized template that must contain the <price> and
 * <symbol> macros. Any price that is empty, does not match, or comes with an invalid template is
 * returned unchanged.
 */
using System;
using System.Text.RegularExpressions;

public static class KFFIAPPriceFormatter
{
	private const string PRICE_FORMAT_LANG_ID = "!!STORE_PRICE_FORMAT";
	private const string MACRO_PRICE_DIGITS = "<price>";
	private const string MACRO_CURRENCY_SYMBOL = "<symbol>";

	public static string changePriceFormat(string oldFormattedPrice)
	{
		// We're not changing any of the formatting for English accounts.
		if (Language.CurrentLanguage() == LanguageCode.EN)
		{
			return oldFormattedPrice;
		}

		string newFormattedPriceFormat = Language.Get(PRICE_FORMAT_LANG_ID);
		return changePriceFormat(oldFormattedPrice, newFormattedPriceFormat);
	}

	private static string changePriceFormat(string oldFormattedPrice, string newFormat)
	{
		if (!string.IsNullOrEmpty(oldFormattedPrice) && isPriceFormatValid(newFormat))
		{
			// For example, "€ 1,99" gives the leading text "€", the numbers "1,99" and empty
			// trailing text, so the template "<price> <symbol>" produces "1,99 €".
			Regex priceRegex = new Regex(@"([^0-9.,]*)([0-9.,]+)([^0-9.,]*)");
			Match match = priceRegex.Match(oldFormattedPrice.Trim());
			if (match.Success)
			{
				string leadingText = match.Groups[1].Value.Trim();
				string numbers = match.Groups[2].Value;
				string trailingText = match.Groups[3].Value.Trim();
				
				// Only one side may hold text. A price with text on both sides, or on neither
				// side, falls through unchanged.
				if (string.IsNullOrEmpty(leadingText) != string.IsNullOrEmpty(trailingText))
				{
					string symbol = string.IsNullOrEmpty(leadingText) ? trailingText : leadingText;
					string newFormattedPrice = newFormat.Replace(MACRO_CURRENCY_SYMBOL, symbol).Replace(MACRO_PRICE_DIGITS, numbers);
					return newFormattedPrice;
				}
			}
		}
		return oldFormattedPrice;
	}

	private static bool isPriceFormatValid(string format)
	{
		// A valid price format should contain both of the macros.
		return format != null && format.Contains(MACRO_CURRENCY_SYMBOL) && format.Contains(MACRO_PRICE_DIGITS);
	}
}
