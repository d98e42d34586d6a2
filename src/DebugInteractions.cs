/*
 * Defines serializable settings containers that Unity can show in the inspector. They cover
 * performance display toggles with a time scale, two string fields describing a wrestler skin, and
 * battle switches for ability use, AI behaviour, damage and the pin meter.
 */
using System;
using UnityEngine;

[System.Serializable]
public class PerformanceDebug
{
    public bool fpsDisplay = false;
    public bool inputLockStatusDisplay = false;
    public bool timeScaleDisplay = false;
    public float timeScale = 1.0f;
    public bool gameStateDisplay = false;
    public bool tutorialStateDisplay = false;
    public bool memoryStateDisplay = false;
    public int  printInputLockCount = 0;
    public bool shouldPrint = false;
}

[System.Serializable]
public class WrestlerSkinDebug
{
    public String SS;
    public String Skin;
}

[System.Serializable]
public class WrestlerAnimDebug
{
    public bool UseDebugAbilityPlayer = false;
    public PlayerTypeEnum WhoPlaysAbility;
    public bool ForceAIAbilityUsage = false;
    public bool ForceAITagUsage = false;
    public bool ForceAIPartnerSave = false;
    public bool SuspendAI = false;
    public bool DisableDamage = false;
    public bool DisablePinMeter = false;
    /// <summary>
    /// Both arrays start as three null slots until the inspector or other code fills them.
    /// </summary>
    public WrestlerSkinDebug[] DebugP1Wrestlers = new WrestlerSkinDebug[3];
    public WrestlerSkinDebug[] DebugP2Wrestlers = new WrestlerSkinDebug[3];

    public int  DebugComboTier = -1;
    public int  DebugComboVar  = -1;
}
