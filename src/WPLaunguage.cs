/*
 * Game languages by two-letter code, numbered 0 to 6.
 */
using UnityEngine;

public enum WPLaunguage
{
	EN = 0,
	FR = 1,
	DE = 2,
	ES = 3,
	PT = 4,
	IT = 5,
    JA = 6,

}
