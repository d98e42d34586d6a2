/*
 * Names animation triggers for submission holds and the modes a badge tile can be shown in.
 */
using UnityEngine;

public enum SubmissionAnimTrigger
{
    Armbar= 0,
    STFU = 1,
    /// <summary>
    /// Unassigned members continue from 1, so Fig4LegLock is 2 and Cloverleaf is 17.
    /// </summary>
    Fig4LegLock,
    SharpShooter,
    BearHug,
    YesLock,
    ChokeHold,
    AbnominalStretch,
    CobraClutch,
    BrockLock,
    SleeperHold,
    CamelClutch,
    HeadStandChinlock,
    Edgecator,
    SeatedArmbar,
    AtomicNoogie,
    TortureRack,
    Cloverleaf,
}

public enum BadgeTileMode
{
    Equip = 0,
    DisplayOnly = 1,
    PowerUp = 2,
}
