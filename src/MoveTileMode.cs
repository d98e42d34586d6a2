/*
 * Lists the two modes in which a move tile can be shown: roster or prep display.
 */
using UnityEngine;

public enum MoveTileMode{ Roster,	PrepDisplay };
