/*
 * Gem enums for board modifiers, gem colours, and how a gem is selected.
 */
using UnityEngine;

public enum GemModifier { None, Multiplier, Immobile, Reinforced, 
    RandomColor, Directional_Horizontal, Directional_Vertical, 
    Directional_Cross, Directional_X, Silenced, Injured, Blast, 
    Charge, Strike, Block, Countdown, Trap, HealthSteal, Heal,
    Submission, RandomMod }

/// <summary>
/// Colours are bit flags, so they combine with |; Rainbow sets all seven of them, giving 127.
/// </summary>
public enum GemType { None = 0, Black = 1, Red = 2, Blue = 4, 
    Green = 8, Yellow = 16, Purple = 32, Loot = 64, 
    Rainbow = Black | Red | Blue | Green | Yellow | Purple | Loot }

public enum GemSelectionType { Manual, Random, Choose, HigherPriority }
