/*
 * Drives one gem on a puzzle board as a Unity UI component. It tracks the gem's bit-flag color
 * type, an optional modifier with two loosely typed parameters, an owning player index and a
 * counter, and redraws sprites, icon prefabs, effects and labels whenever these change. Movement
 * uses two queues: MoveTo fills destinations, which FixedUpdate eases toward. FallTo fills fall
 * waypoints, which FixedUpdate plays out under gravity, but only once no destination remains and
 * the board is not dropping blocks. Springs read in Update squash the gem's scale after landings,
 * bounces and while held. Static helpers compare color flags and compute damage and healing from
 * player stats, boosts and match mode, both for live blocks and for match records.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class PZGameBlock : MonoBehaviour
{
    /// <summary>
    /// Downward acceleration in local units per second squared, added to velocity while following
    /// fall waypoints; FixedUpdate takes its absolute value, so the sign does not matter.
    /// </summary>
    public const float FALL_GRAVITY = 2800;
    protected const float BOUNCE_SPRING_FORCE_X = 200;
    protected const float BOUNCE_SPRING_FORCE_Y = 200;
    /// <summary>
    /// Fraction of the saved scale added per unit of spring position. Update widens x by 10% per
    /// unit and narrows y by 5% per unit, since the two are applied with opposite signs.
    /// </summary>
    protected const float BOUNCE_SIZE_X = 0.1f;
    protected const float BOUNCE_SIZE_Y = 0.05f;
    /// <summary>
    /// Force added to each spring on every FixedUpdate while SetHeld(true) is in effect, so a held
    /// gem keeps being pushed instead of settling.
    /// </summary>
    protected const float HELD_SPRINGFORCE_X = 20;
    protected const float HELD_SPRINGFORCE_Y = 20;
    protected const float PARTICLE_Z = -1.0f;

    /// <summary>
    /// Shake envelope used by Update: SHAKE_COUNT sine cycles over SHAKE_TIME seconds, with
    /// amplitude SHAKE_SCALE_X fading linearly to zero. At 0.25 s the fade factor (1 - 0.5) halves
    /// the peak to 5 units.
    /// </summary>
    protected const float SHAKE_SCALE_X = 10f;
    protected const float SHAKE_TIME = 0.5f;
    protected const float SHAKE_COUNT = 3f;

    [System.Serializable]
    protected class WaypointInfo
    {
        public Vector2 start;
        public Vector2 dest;
        public WaypointInfo(Vector2 s, Vector2 d) { start = s; dest = d; }
    };
    /// <summary>
    /// Rule DoBlockColorsMatch uses when comparing gem types as bit flags.
    /// </summary>
    public enum BlockColorMatchType
    {
        MatchAny,   // there's at least one common bit
        MatchAll,   // block contains all the bits
        ExactMatch, // all bits match
    };

    public Image blockImage;
    public Image modifierImage;
    public Image gemFXMaskImage;
    public LORNETIASpring xSpring;
    public LORNETIASpring ySpring;
    public Text counterLabel;
    public Text countdownLabel;
    public UITweenController submissionHighlightTween;
    public UITweenController showGemModifierTween;
    public UITweenController hideGemModifierTween;
    public GameObject submissionModifier;
    /// <summary>
    /// Images tinted by DoUpdateSpriteColor. Their colors at the first tint are stored in
    /// origColorsOfImagesToColorize, and every later tint multiplies from those stored values, so
    /// tints never compound.
    /// </summary>
    public Image[] imagesToColorize;
    public Transform translationRoot;
    public Transform modifierParent;


    /// <summary>
    /// Palette indexed by GetBlockColorIndex, which gives the highest set bit of a GemType. Entry
    /// order must therefore follow the enum's bit order, and any index outside the array falls back
    /// to white in the lookups.
    /// </summary>
    public static Color[] blockColors = new Color[]
    {
        new Color(1f, 0.5f ,0), // Blessing = #FF8000 = black
        new Color(0.984313726f, 0, 0.0823529437f), // Fatigue = #FB0015 = fatigue
        new Color(0.00392156886f, 0.352941185f, 0.945098043f), // Power = #015AF1 = speed
        new Color(0.294117659f, 0.803921580f, 0.0588235296f), // Defense = #4BCD0F = defense
        new Color(0.94901961f, 0.847058833f, 0.180392161f), // Wisdom = #F2D82E = luck
        new Color(0.596078455f, 0.133333340f, 1), // Desire = #9822FF = stamina
        new Color(1, 1, 1) // Rainbow
    };

    /// <summary>
    /// Label tints chosen by UpdateGemText. The owner color is used when the side the modifier
    /// affects maps to the owner's index, and the opponent color otherwise. The both color is used
    /// when the modifier affects both sides or the owner is not 0 or 1.
    /// </summary>
    public static Color ownerMultiplierColor = new Color(0.0f, 0.0f, 1.0f);
    public static Color opponentMultiplierColor = new Color(1.0f, 0.0f, 0.0f);
    public static Color bothMultiplierColor = new Color(0.0f, 0.0f, 0.0f);

    protected GemType _gemType;
    protected GemModifier _gemModifier;
    protected GemModifierData gemModifierData;

    /// <summary>
    /// Running flip coroutine, or null when none is running. IsFlippingGem and CancelFlipGem rely
    /// on FlipGemCoroutine clearing it when it finishes.
    /// </summary>
    protected IEnumerator flippingGemCoroutine;
    protected int flipGemPlayerIndex;
    protected Vector3 origPosBeforeFlipGem;

    /// <summary>
    /// Filled lazily on the first DoUpdateSpriteColor call and sized to imagesToColorize at that
    /// moment.
    /// </summary>
    protected Color[] origColorsOfImagesToColorize;

    protected PZGameGemModifierIcon gemModifierIcon;
    protected Sprite modifierSprite;
    protected GameObject gemModifierInitiateFX;
    protected GameObject gemModifierIdleFX;

    protected Sprite blockSprite;
    protected Sprite blockSprite_Blank;
    protected Sprite gemFXMaskSprite;
    
    protected PZGameBoard board = null;
    protected Vector3 origPos;
    protected Vector3 origScale;
    protected float xSpringForce = 0;
    protected float ySpringForce = 0;
    protected bool selected = false;
    protected bool done = false;
    protected int counter;
    /// <summary>
    /// Base tint that DoUpdateSpriteColor uses in place of white when set, before the brightness
    /// scale is applied.
    /// </summary>
    protected Color? spriteColorOverride = null;
    protected bool held = false;
    /// <summary>
    /// Deferred recolor flag polled in Update; it is consumed only while the puzzle state is Play.
    /// </summary>
    protected bool needToUpdateSpriteColor;
    /// <summary>
    /// Fall velocity in local units per second. It keeps accumulating gravity across consecutive
    /// waypoints and is zeroed only when the last waypoint is reached.
    /// </summary>
    protected Vector2 velocity;

    protected Vector3 origImageScale;
    protected Vector3 origImageEulerAngles;
    /// <summary>
    /// Last scale written by Update. It starts at zero so the first Update always writes
    /// transform.localScale.
    /// </summary>
    protected Vector3 currScale = Vector3.zero;

    /// <summary>
    /// Time.time at which Shake started, or -1 when no shake is running.
    /// </summary>
    protected float shakeStartTime = -1f;

    /// <summary>
    /// Pending fall legs and pending eased moves. FixedUpdate serves destinations first and starts
    /// falls only when the destination list is empty.
    /// </summary>
    protected List<WaypointInfo> fallWaypoints = new List<WaypointInfo>();
    protected List<Vector2> destinations = new List<Vector2>();
    /// <summary>
    /// SPEED is the fraction of the remaining gap covered per fixed step, and EPSILON is the gap at
    /// which an axis snaps to its target. At 0.16 a gap of 100 shrinks to 84, then to about 70.6,
    /// and so on.
    /// </summary>
    public const float DEFAULT_SPEED = 0.16f;
    public const float DEFAULT_EPSILON = 0.08f;
    /// <summary>
    /// MoveTo overwrites SPEED with its own argument, and the new value applies to every queued
    /// destination, including ones queued earlier.
    /// </summary>
    protected float SPEED = DEFAULT_SPEED;
    protected float EPSILON = DEFAULT_EPSILON;

    private List<ParticleSystem> pSystems = new List<ParticleSystem>();

    /// <summary>
    /// Edge lengths that UpdateGemSize switches the block, modifier and mask images between.
    /// </summary>
    public float SmallSpriteSize = 60.0f;
    private float OriginalSpriteSize = 64.0f;

    // is the (player) owner of this block
    protected int _ownerPlayerIndex = -1;

    /// <summary>
    /// Setting through the property also refreshes the labels. SetGemModifier writes the backing
    /// field directly when setupSprite is false, so no display work runs. -1 marks an unowned
    /// block.
    /// </summary>
    public int ownerPlayerIndex
    {
        get { return _ownerPlayerIndex; }
        set
        {
            _ownerPlayerIndex = value;
            UpdateGemText();
        }
    }

    /// <summary>
    /// Brightness factor multiplied into the tint. Start takes the board's value for index -1, and
    /// a flip later takes the value for the flipping player. Any value other than 1 also switches
    /// blockImage to the board's opponent material.
    /// </summary>
    protected float playerTurnColorScale = 1.0f;

    public PZGameGridCell gridCell { get; set; }
    public DestinationReachedCallback destinationReachedCallback { get; set; }
    public GemType respawnGemType { get; set; }
    
    /// <summary>
    /// Setting the type alone changes no sprite and does not recheck the modifier; ChangeGemType is
    /// the path that does both.
    /// </summary>
    public GemType gemType
    {
        get { return _gemType; }
        set
        {
            _gemType = value;
        }
    }

    public GemModifier gemModifier
    {
        get { return _gemModifier; }
        set
        {
            _SetGemModifier(value, true);
        }
    }

    /// <summary>
    /// Leaving Multiplier first resets the counter to 1. Modifier data is looked up by the enum
    /// name and kept only if it accepts the current gemType, so gemType must be set before the
    /// modifier. A rejected modifier is still stored, but with null data, which makes
    /// GetGemModifier return it for every player and leaves SetupSprite with no icon path.
    /// </summary>
    private void _SetGemModifier(GemModifier value, bool setupSprite)
    {
        if(_gemModifier == GemModifier.Multiplier && value != GemModifier.Multiplier)
        {
            _SetCounter(1, setupSprite);
        }

        gemModifierData = null;
        if (value != GemModifier.None && GemModifierDataManager.Instance.ContainsKey(value.ToString()))
        {
            var data = GemModifierDataManager.Instance.GetData(value.ToString(), true);
            // check if owning gem type valid with modifier gem type
            if (data == null 
                || data.IsValidGemType(gemType))
            {
                gemModifierData = data;
            }
        }

        _gemModifier = value;

        if (setupSprite)
        {
            UpdateGemText();
            SetupSprite();
        }
    }

    // get modifier that would be active for the local player
    public GemModifier GetGemModifier()
    {
        // Uses the current player's type value as the index, so the result depends on whose turn
        // it is.
        return GetGemModifier(Singleton<WPGame>.Instance.CurrentPlayer.Type.IntValue);
    }

    public GemModifierData GetGemModifierData()
    {
        return gemModifierData;
    }

    // get modifier that would be active for given player
    public GemModifier GetGemModifier(int targetPlayerIndex)
    {
        // no override for modifier
        if (gemModifierData == null 
            || gemModifierData.AffectsPlayer(targetPlayerIndex, ownerPlayerIndex))
        {
            // Null data means nothing limits who is affected, so the stored modifier applies to
            // any target player.
            return gemModifier;
        }

        return GemModifier.None;
    }

    // get modifier that would be active if owner is given index
    public GemModifier GetGemModifierForOwner(int ownerplayerindex)
    {
        // An unowned block (index below 0) reports its modifier for any owner. An owned block
        // reports it only for a matching index: a block owned by 1, asked about owner 0, gives
        // None.
        if (ownerPlayerIndex < 0 
            || ownerPlayerIndex == ownerplayerindex)
        {
            return gemModifier;
        }

        return GemModifier.None;
    }

    public object gemModifierParam1 { get; set; }
    public object gemModifierParam2 { get; set; }
    public AbilityState gemModifierAbilityState { get; set; }

    /// <summary>
    /// Returns the boosted Counter only when the modifier is Multiplier and it either has no data
    /// or its data affects the current player. Every other case counts as a factor of 1.
    /// </summary>
    public int GetMultiplier()
    {
        var player = Singleton<WPGame>.Instance.CurrentPlayer;
        if (gemModifier != GemModifier.Multiplier
            || (gemModifierData != null && !gemModifierData.AffectsPlayer(player.Type.IntValue, ownerPlayerIndex)))
        {
            return 1;
        }
        else
        {
            return Counter;
        }
    }

    /// <summary>
    /// Refuses, changing nothing, when modifier data is missing or rejects gemType; None is always
    /// accepted. Otherwise it stores the owner, parameters and ability state, then derives the
    /// counter for each modifier. Multiplier is applied only after its counter is set, because
    /// GetTexturePath receives the counter when the sprite is built. With setupSprite false, the
    /// owner and counter change without any label or sprite refresh.
    /// </summary>
    public bool SetGemModifier(GemModifier value, object param1, object param2, AbilityState abilityState, int ownerplayerindex = -1, bool setupSprite = true)
    {
        if (!CanReceiveGemModifier(value))
        {
            return false;
        }

        // Cleared before the owner setter calls UpdateGemText, so label colors computed there
        // cannot come from the previous modifier's data.
        gemModifierData = null;

        if (ownerplayerindex >= 0)
        {
            if (setupSprite)
            {
                ownerPlayerIndex = ownerplayerindex;
            }
            else
            {
                _ownerPlayerIndex = ownerplayerindex;
            }
        }

        // For Multiplier need caller to do this in the correct order.
        if (value != GemModifier.Multiplier)
        {
            _SetGemModifier(value, setupSprite);
        }
        
        gemModifierParam1 = param1;
        gemModifierParam2 = param2;
        gemModifierAbilityState = abilityState;

        switch (value)
        {
            case GemModifier.Heal:
            case GemModifier.Strike:
            case GemModifier.Block:
                {
                    // Ability-driven counter: non-int parameters become 0, and the counter is min
                    // + (max - min) * LevelGrowth, truncated to int. Parameters 10 and 30 at
                    // growth 0.5 give 20.
                    if (gemModifierAbilityState != null && gemModifierAbilityState.Item != null)
                    {
                        if (gemModifierParam1 == null || gemModifierParam1.GetType() != typeof(int))
                        {
                            gemModifierParam1 = 0;
                        }
                        if (gemModifierParam2 == null || gemModifierParam2.GetType() != typeof(int))
                        {
                            gemModifierParam2 = 0;
                        }

                        var theValue = (int)GetInterpolatedParamsValue();
                        _SetCounter(theValue, setupSprite);
                    }
                    else
                    {
                        // try to get player, if none it is used by gem random color spawn mode
                        var player2 = (ownerPlayerIndex < 0 || ownerPlayerIndex >= 2) ?
                            null : Singleton<WPGame>.Instance.Players[ownerPlayerIndex];
                        // Without an ability item, the counter becomes the owner's stat for this
                        // gem type. Owners outside 0..1 have no player, so the counter keeps its
                        // previous value.
                        if (player2 != null)
                        {
                            _SetCounter((int)player2.GetStatForGemType(gemType), setupSprite);
                        }
                    }
                }
                break;
            case GemModifier.Multiplier:
                {
                    // Non-int parameters default to 2, and a missing param2 copies param1, giving
                    // a flat range. The counter is the interpolated value, which is 0 unless an
                    // ability state with an item is attached.
                    int num = 2;
                    if (gemModifierParam1 == null || gemModifierParam1.GetType() != typeof(int))
                    {
                        gemModifierParam1 = num;
                    }
                    if (gemModifierParam2 == null || gemModifierParam2.GetType() != typeof(int))
                    {
                        gemModifierParam2 = gemModifierParam1;
                    }

                    var c = (int)GetInterpolatedParamsValue();
                    _SetCounter(c, setupSprite);

                    _SetGemModifier(value, setupSprite);
                }
                break;
            case GemModifier.Countdown:
                {
                    // The Countdown counter is param1 when it is an int, otherwise 1.
                    int num = (gemModifierParam1 != null && gemModifierParam1.GetType() == typeof(int)) ? (int)gemModifierParam1 : 1;
                    _SetCounter(num, setupSprite);
                }
                break;
            case GemModifier.Submission:
                {
                    // Submission stores in param2 whether a positive count was supplied, and
                    // UpdateGemText shows the countdown label only when that bool is true. A count
                    // of 0 or a non-int stores false with a counter of 1.
                    if (gemModifierParam1 == null) gemModifierParam1 = 0;

                    int c = (gemModifierParam1.GetType() == typeof(int)) ? (int)gemModifierParam1 : 0;
                    gemModifierParam2 = (c > 0);
                    if (c > 0)
                    {
                        _SetCounter(c, setupSprite);
                    }
                    else
                    {
                        _SetCounter(1, setupSprite);
                    }
                }
                break;
        }

        return true;
    }

    /// <summary>
    /// Unlike SetGemModifier it never refuses and always makes player 1 the owner; the owner setter
    /// refreshes the labels. Heal, Strike and Block take counterValue when it is positive,
    /// otherwise player 1's stat for gemType. Multiplier takes counterValue unchanged. Labels and
    /// sprites are refreshed once more at the end, after the counter is final.
    /// </summary>
    public void GemModSpawnModeSetModifier(GemModifier value, int counterValue = -1)
    {
        gemModifierData = null;

        ownerPlayerIndex = 1;

        _SetGemModifier(value, true);

        switch (value)
        {
            case GemModifier.Heal:
            case GemModifier.Strike:
            case GemModifier.Block:
                if (counterValue > 0)
                {
                    _SetCounter(counterValue, true);
                }
                else
                {
                    var player = Singleton<WPGame>.Instance.Players[1];
                    if (player != null)
                    {
                        _SetCounter((int)player.GetStatForGemType(gemType), true);
                    }
                }
                break;
            case GemModifier.Multiplier:
                _SetCounter(counterValue, true);
                break;
        }

        UpdateGemText();
        SetupSprite();
    }

    /// <summary>
    /// Reading applies BoostController's modifier effect boost whenever there is both a modifier
    /// and an owner. Code that writes a count back, such as ChangeGemType, reads GetRawCounterCount
    /// instead so the boost is not applied twice.
    /// </summary>
    public int Counter
    {
        get
        {
            if (_gemModifier != GemModifier.None && _ownerPlayerIndex >= 0)
            {
                return Singleton<BoostController>.Instance.ApplyGemModifierEffectBoost((PlayerType)_ownerPlayerIndex, counter, false, _gemModifier);
            }

            return counter;
        }

        set
        {
            _SetCounter(value, true);
        }
    }

    public int GetRawCounterCount() { return counter; }

    /// <summary>
    /// updateText false lets batch setters change the value without touching labels. The Countdown
    /// and Submission labels show this raw value, while the Multiplier label shows the boosted
    /// Counter.
    /// </summary>
    private void _SetCounter(int value, bool updateText)
    {
        counter = value;

        if (updateText)
        {
            UpdateGemText();
        }
    }

    public bool Done
    {
        get { return done; }
        set { done = value; }
    }

    public bool isBeingDestroyed { get; set; }
    public bool directionalGemTriggered { get; set; }
    
    // Use this for initialization
    public virtual void Awake()
    {
        if (modifierImage != null)
        {
            // Starts hidden. SetupSprite shows modifiers by spawning icon prefabs rather than by
            // enabling this image.
            modifierImage.gameObject.SetActive(false);
            modifierImage.enabled = false;
        }

        board = PZGameBoard.Instance;

        if (Application.isPlaying && blockImage == null)
        {
            blockImage = GetComponentInChildren<Image>();
        }

        if (blockImage != null)
        {
            origImageScale = blockImage.transform.localScale;
            origImageEulerAngles = transform.localEulerAngles;
        }

        SaveScale();
        SavePosition();
    }

    /// <summary>
    /// Takes the board's turn brightness for index -1 and applies the first tint and label pass. It
    /// then attaches a VFX_ParticleCleanup component to every child particle system, including
    /// inactive ones.
    /// </summary>
    public virtual void Start ()
    {
        playerTurnColorScale = PZGameBoard.Instance.GetPlayerTurnColorScale(-1);

        UpdateSpriteColor();

        UpdateGemText();
        
        ParticleSystem[] pSystems = GetComponentsInChildren<ParticleSystem>(true);
        foreach (var particleSystem in pSystems)
        {
            particleSystem.gameObject.AddComponent<VFX_ParticleCleanup>();
        }
    }
    
    public void SaveScale()
    {
        origScale = transform.localScale; 
    }
    
    /// <summary>
    /// Also drops any queued falls and moves, so calling it mid-move stops the block where it is
    /// and makes that the saved position.
    /// </summary>
    public void SavePosition()
    {
        fallWaypoints.Clear();
        destinations.Clear();
        origPos = transform.position;
    }

    /// <summary>
    /// Converts a world point into the parent's local space and records a leg that starts at the
    /// current local position. Several calls made before moving therefore all start from the same
    /// point, not from the previous leg's end.
    /// </summary>
    public void FallTo(Vector2 p)
    {
        p = transform.parent.InverseTransformPoint(p);
        fallWaypoints.Add(new WaypointInfo(new Vector2(transform.localPosition.x, transform.localPosition.y), p));
    }

    // Update is called once per frame
    public virtual void Update ()
    {
        Vector3 newScale = origScale;
        float eps = 0.01f;
        // Spring positions within 0.01 count as rest, so that axis returns exactly to the saved
        // scale. With origScale 1 and the x spring at 0.5, the width becomes 1.05.
        if (xSpring != null && Mathf.Abs(xSpring.GetPosition()) > eps)
        {
            newScale.x = origScale.x + xSpring.GetPosition() * origScale.x * BOUNCE_SIZE_X;
        }
        if (ySpring != null && Mathf.Abs(ySpring.GetPosition()) > eps)
        {
            newScale.y = origScale.y - ySpring.GetPosition() * origScale.y * BOUNCE_SIZE_Y;
        }
        // Writes only on change, so a block at rest does not touch its transform every frame.
        if (currScale != newScale)
        {
            currScale = newScale;
            transform.localScale = newScale;
        }

        if (shakeStartTime >= 0f && translationRoot != null)
        {
            var elapsedTime = Time.time - shakeStartTime;
            if (elapsedTime <= SHAKE_TIME)
            {
                var pos = translationRoot.localPosition;
                // The offset is sin(t / 0.5 * 2π * 3) * 10 * (1 - t / 0.5). Only translationRoot's
                // x moves, and the whole root is zeroed when the shake ends.
                pos.x = Mathf.Sin(elapsedTime / SHAKE_TIME * Mathf.PI * 2f * SHAKE_COUNT) * SHAKE_SCALE_X * (1 - elapsedTime / SHAKE_TIME);
                translationRoot.localPosition = pos;
            }
            else
            {
                shakeStartTime = -1f;
                translationRoot.localPosition = Vector3.zero;
            }
        }

        // A falling block found below its first waypoint's destination is snapped onto that
        // destination, so it is never drawn beneath its target.
        if (fallWaypoints.Count > 0 && destinations.Count <= 0 && PZGameBoard.isDroppingBlocks == false)
        {
            Vector2 dest = fallWaypoints[0].dest;
            Vector3 curr = transform.localPosition;
            if (curr.y < dest.y)
            {
                transform.localPosition = new Vector3(dest.x, dest.y, transform.localPosition.z);
            }
        }

        if (blockImage != null)
        {
            // Reapplied every frame, so a scale change made to the image elsewhere lasts at most
            // one frame.
            blockImage.transform.localScale = origImageScale;
        }

        if (gridCell != null)
        {
            // Highlight and fade are polled here, so a highlighted or faded cell recolors every
            // frame. Leaving those states needs another UpdateSpriteColor call, such as the one in
            // MoveToGridCell.
            if (gridCell.Highlighted || gridCell.Faded)
            {
                UpdateSpriteColor();
            }
        }

        if (needToUpdateSpriteColor && PZGame.Instance != null && PZGame.Instance.GetPuzzleState() == PZGame.PuzzleState.Play)
        {
            needToUpdateSpriteColor = false;
            DoUpdateSpriteColor();
        }
    }

    /// <summary>
    /// Moves the block in fixed steps. Destinations are served first, waypoint falls run only when
    /// no destination remains, and both pause while the board's isDroppingBlocks flag is set. The
    /// held spring forces are added last, on every step.
    /// </summary>
    private void FixedUpdate()
    {
        if(destinations.Count > 0 && !PZGameBoard.isDroppingBlocks)
        {
            Vector3 dest = destinations[0];

            // Each axis moves by SPEED times the remaining gap and snaps once within EPSILON, so
            // motion eases out. A gap of 1.0 at 0.16 becomes 0.84, then 0.7056, and drops under
            // 0.08 after about 15 steps.
            float diff = dest.x - transform.localPosition.x;
            // Keeps the current depth, so only x and y are driven.
            dest.z = transform.localPosition.z;
            if (Mathf.Abs(diff) <= EPSILON)
            {
                transform.localPosition = new Vector3(dest.x, transform.localPosition.y, dest.z);
            }
            else
            {
                transform.localPosition = transform.localPosition + new Vector3(diff * SPEED, 0, 0);
            }

            diff = dest.y - transform.localPosition.y;
            if (Mathf.Abs(diff) <= EPSILON)
            {
                transform.localPosition = new Vector3(transform.localPosition.x, dest.y, dest.z);
            }
            else
            {
                transform.localPosition = transform.localPosition + new Vector3(0, diff * SPEED, 0);
            }

            // On arrival the destination is removed and OnBlockMoved runs, which by default
            // refreshes the sprite.
            if (Mathf.Abs(dest.x - transform.localPosition.x) <= EPSILON && Mathf.Abs(dest.y - transform.localPosition.y) <= EPSILON)
            {
                transform.localPosition = dest;
                destinations.RemoveAt(0);
                OnBlockMoved();
            }
        }

        if (fallWaypoints.Count > 0 && destinations.Count <= 0 && PZGameBoard.isDroppingBlocks == false)
        {
            Vector2 src = fallWaypoints[0].start;
            Vector2 dest = fallWaypoints[0].dest;
            Vector3 curr = transform.localPosition;
            // Steps only while the next step stays above the destination; the step that would
            // reach or cross it lands exactly on dest instead. A leg with no downward travel
            // therefore snaps on its first step. When the leg moves sideways, x is recomputed from
            // how far y has progressed, so the block follows the straight line from start to dest.
            if (curr.y + velocity.y * Time.deltaTime > dest.y)
            {
                transform.localPosition += (Vector3)velocity * Time.deltaTime;
                velocity += new Vector2(0, -Mathf.Abs(FALL_GRAVITY)) * Time.deltaTime;
                float x_diff = dest.x - src.x;
                if (x_diff != 0f)
                {
                    float y_diff = dest.y - src.y;
                    // Start y 100, dest y 0 and current y 25 give fraction 0.75, which places x
                    // three quarters of the way from start x to dest x. The clamp keeps x between
                    // the two ends.
                    float fraction = y_diff != 0 ? (transform.localPosition.y - src.y) / y_diff : 0;
                    if (fraction < 0)
                    {
                        fraction = 0;
                    }
                    else if (fraction > 1f)
                    {
                        fraction = 1f;
                    }
                    transform.localPosition = new Vector3(src.x + x_diff * fraction, transform.localPosition.y, transform.localPosition.z);
                }
            }
            else
            {
                // Velocity carries into the next leg. Only after the final leg is it zeroed, the
                // springs kicked for a landing bounce, OnBlockMoved run and
                // destinationReachedCallback invoked.
                transform.localPosition = new Vector3(dest.x, dest.y, transform.localPosition.z);
                fallWaypoints.RemoveAt(0);
                
                if(fallWaypoints.Count <= 0)
                {
                    velocity = Vector2.zero;
                    if (xSpring != null)
                    {
                        xSpring.AddForce(BOUNCE_SPRING_FORCE_X);
                    }
                    if (ySpring != null)
                    {
                        ySpring.AddForce(BOUNCE_SPRING_FORCE_Y);
                    }

                    OnBlockMoved();

                    if (destinationReachedCallback != null)
                    {
                        destinationReachedCallback(this);
                    }
                }
            }
        }

        // Constant forces from SetHeld, applied on every fixed step while nonzero.
        if (xSpring != null && xSpringForce != 0.0f)
        {
            xSpring.AddForce(xSpringForce);
        }
        if (ySpring != null && ySpringForce != 0.0f)
        {
            ySpring.AddForce(ySpringForce);
        }
    }
    
    /// <summary>
    /// True while any waypoint is queued, even if the fall is paused by isDroppingBlocks or is
    /// waiting for destinations.
    /// </summary>
    public bool IsDropping()
    {
        return fallWaypoints.Count > 0;
    }

    public void Select(int matchcount = 0)
    {
        selected = true;
        SetupSprite();
    }

    public void Unselect(int matchcount = 0)
    {
        selected = false;
        SetupSprite();
    }

    public enum DestroyType
    {
        None,
        ColorMatch,
        Ability,
        Match4,
        Directional,
        Blast
    }

    public delegate void BlockDestroyedCallback(PZGameBlock block);
    public delegate void DestinationReachedCallback(PZGameBlock block);

    /// <summary>
    /// A block whose modifier for the current player is Reinforced survives: it loses the modifier,
    /// switches to respawnGemType when one is set, and adds to the loot count. Any other block is
    /// marked as being destroyed, counted on the board, detached from its cell and board, and
    /// handed to its destroy animation; unless silent, it also fires trap and game notifications
    /// first. The callback runs in both cases, after the state change.
    /// </summary>
    public virtual void DestroyBlock(GemMatch match, int matchIndex, BlockDestroyedCallback callback, DestroyType destroyType, bool silent = false)
    {
        if (GetGemModifier() == GemModifier.Reinforced)
        {
            // Cleared through the property, which refreshes labels and sprites, before
            // ChangeGemType reapplies the now-None modifier.
            gemModifier = GemModifier.None;

            if (respawnGemType != GemType.None)
            {
                ChangeGemType(respawnGemType);
            }
            Singleton<WPGame>.Instance.AddUserLootGemCount(this);
        }
        else
        {
            isBeingDestroyed = true;
            ++board.destroyByMatchedCount;

            bool willdestroy = true;
            if (willdestroy)
            {
                if (!silent)
                {
                    // Trap handling runs before OnDestroyBlock, so a trap modifier has already
                    // been cleared when the game is notified.
                    ProcessTrapTrigger();
                    Singleton<WPGame>.Instance.OnDestroyBlock(this, match, matchIndex);
                }

                if (gridCell != null)
                {
                    // The cell is notified while it still links to this block and is unlinked
                    // afterwards.
                    gridCell.OnBlockDestroyed(this, destroyType, silent);
                    gridCell.block = null;
                }

                if (board != null)
                {
                    board.RemoveBlock(this);
                }

                PZGame.Instance.OnBlockDestroyed(this, destroyType, silent);
                
                board.RemoveBlock(this);

                // PlayDestroyAnim defaults to DoDestroyBlock, which removes the GameObject
                // immediately when silent and at the end of the frame otherwise. Subclasses can
                // override both.
                PlayDestroyAnim(destroyType, silent);
                Singleton<BattleHudAbilityEffectsController>.Instance.DestroyStampsOnBoard(this);
            }
            else
            {
                isBeingDestroyed = false;
            }
        }

        if (callback != null)
        {
            callback(this);
        }
    }

    /// <summary>
    /// Relinks the block between cells and reparents it under the new cell. Queued fall waypoints
    /// are converted to world space under the old parent and back to local space under the new one,
    /// so a fall in progress keeps its world path. A null cell unlinks the old cell but keeps the
    /// current parent. Passing the current cell does nothing, not even a recolor.
    /// </summary>
    public void MoveToGridCell(PZGameGridCell newcell)
    {
        if (newcell != gridCell)
        {
            if (gridCell != null)
            {
                gridCell.block = null;
            }

            if (newcell != null)
            {
                newcell.block = this;
            }

            gridCell = newcell;

            foreach (var wayPoint in fallWaypoints)
            {
                wayPoint.start = transform.parent.TransformPoint(wayPoint.start);
                wayPoint.dest = transform.parent.TransformPoint(wayPoint.dest);
            }

            if (gridCell != null)
            {
                transform.parent = gridCell.transform;
            }

            if (transform.parent != null)
            {
                foreach (var wayPoint in fallWaypoints)
                {
                    wayPoint.start = transform.parent.InverseTransformPoint(wayPoint.start);
                    wayPoint.dest = transform.parent.InverseTransformPoint(wayPoint.dest);
                }
            }
            
            UpdateSpriteColor();
        }
    }

    /// <summary>
    /// While held, FixedUpdate adds 20 to each spring on every step, keeping the gem visibly
    /// squashed. Releasing sets both forces to zero and lets the springs settle on their own.
    /// </summary>
    public void SetHeld(bool b)
    {
        held = b;
        xSpringForce = (!held) ? 0 : HELD_SPRINGFORCE_X;
        ySpringForce = (!held) ? 0 : HELD_SPRINGFORCE_Y;
        SetupSprite();
    }

    public void ShowHint()
    {
        Bounce();
    }

    public void Bounce()
    {
        if (xSpring != null)
        {
            xSpring.AddForce(BOUNCE_SPRING_FORCE_X);
        }
        if (ySpring != null)
        {
            ySpring.AddForce(BOUNCE_SPRING_FORCE_Y);
        }
    }

    /// <summary>
    /// Resets the clock, so calling it during a shake restarts the envelope at full amplitude.
    /// </summary>
    public void Shake()
    {
        shakeStartTime = Time.time;
    }

    /// <summary>
    /// A negative speed teleports in world space and leaves the queue alone. Otherwise the world
    /// target is queued in the parent's local space, and speed replaces the shared SPEED, which
    /// also affects targets already queued.
    /// </summary>
    public void MoveTo(Vector2 pos, float speed = DEFAULT_SPEED)
    {
        if (speed < 0f)
        {
            transform.position = new Vector3(pos.x, pos.y, transform.position.z);
        }
        else
        {
            SPEED = speed;
            destinations.Add(transform.parent.InverseTransformPoint(pos));
        }
    }

    public bool IsMoving()
    {
        // An inactive block reports not moving even with targets queued, since FixedUpdate does
        // not run on inactive objects.
        return gameObject.activeInHierarchy && destinations.Count > 0;
    }

    public void UpdateSpriteColor()
    {
        DoUpdateSpriteColor();
    }

    /// <summary>
    /// Each tinted image becomes its original color times the cell factor times the base tint, with
    /// the base tint's rgb scaled by playerTurnColorScale and its alpha unscaled. An original of
    /// (1,1,1,1), a faded factor of 0.4 and a scale of 0.5 give (0.2,0.2,0.2,0.4). A block with no
    /// cell is treated like a highlighted one and is not faded.
    /// </summary>
    private void DoUpdateSpriteColor()
    {
        Color color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        if (spriteColorOverride != null)
        {
            color = spriteColorOverride.Value;
        }
        color.r *= playerTurnColorScale;
        color.g *= playerTurnColorScale;
        color.b *= playerTurnColorScale;

        Color color2;

        if(gridCell == null || gridCell.Highlighted)
        {
            color2 = Color.white;
        }
        else if(gridCell != null && gridCell.Faded)
        {
            color2 = new Color(0.4f, 0.4f, 0.4f, 0.4f);
        }
        else
        {
            color2 = Color.white;
        }

        if (blockImage != null)
        {
            // Any brightness other than exactly 1 selects the board's opponent material; 1 clears
            // the material so the image uses its default.
            blockImage.material = (playerTurnColorScale != 1.0f && board != null) ? board.opponentGemMaterial : null;
        }

        bool initArray = false;

        // Originals are captured only once. Later tints never compound, but a color set on one of
        // these images elsewhere is overwritten from the stored original on the next tint.
        if (origColorsOfImagesToColorize == null)
        {
            origColorsOfImagesToColorize = new Color[imagesToColorize.Length];
            initArray = true;
        }

        for (int i = 0; i < imagesToColorize.Length; ++i)
        {
            Image image = imagesToColorize[i];
            if (image != null)
            {
                if (initArray)
                {
                    origColorsOfImagesToColorize[i] = image.color;
                }
                image.color = new Color(origColorsOfImagesToColorize[i].r * color2.r * color.r, origColorsOfImagesToColorize[i].g * color2.g * color.g, origColorsOfImagesToColorize[i].b * color2.b * color.b, origColorsOfImagesToColorize[i].a * color2.a * color.a);
            }
        }
    }

    /// <summary>
    /// true selects SmallSpriteSize and false the original 64. The block, modifier and mask images
    /// must all be assigned, because none is checked for null.
    /// </summary>
    public void UpdateGemSize(bool use)
    {
        float _spriteSize = !use ? OriginalSpriteSize : SmallSpriteSize;
        Vector2 spriteSize = new Vector2(_spriteSize, _spriteSize);
        blockImage.rectTransform.SetSize(spriteSize);
        modifierImage.rectTransform.SetSize(spriteSize);
        gemFXMaskImage.rectTransform.SetSize(spriteSize);
    }

    public virtual Vector3 GetBlockFXPosition()
    {
        return transform.position;
    }

    /// <summary>
    /// Uses the blank base sprite only when a modifier with data and a nonempty icon path exists
    /// and a blank sprite is loaded; otherwise it uses the icon base sprite. The modifier sprite
    /// comes from the data's texture path, where Trap icons show only for owner indices of 0 or
    /// below. Black gems without modifier data show the ladder or cage icon instead. Icon and
    /// effect objects are rebuilt only when that sprite changes.
    /// </summary>
    public virtual void SetupSprite()
    {
        var modifierIconPath = gemModifierData != null ? gemModifierData.GetTexturePath(ownerPlayerIndex, Counter) : null;

        if (blockImage != null)
        {
            if (gemModifier == GemModifier.None
                || gemModifierData == null
                || string.IsNullOrEmpty(modifierIconPath)
                || blockSprite_Blank == null)
            {
                blockImage.sprite = blockSprite;
            }
            else
            {
                blockImage.sprite = blockSprite_Blank;
            }
        }

        if (modifierImage != null)
        {
            Sprite newSprite = null;
            if (gemModifierData != null)
            {
                if (!string.IsNullOrEmpty(modifierIconPath))
                {
                    if (gemModifier != GemModifier.Trap || ownerPlayerIndex <= 0)
                    {
                        newSprite = LORNETIAResourceManager.Instance.LoadResource(modifierIconPath, typeof(Sprite)) as Sprite;
                    }
                }
            }
            else if (Singleton<WPGame>.Instance != null 
                && Singleton<WPGame>.Instance.IsUsingLadderUI() 
                && gemType == GemType.Black)
            {
                // displaying ladder icon
                newSprite = Singleton<WPGame>.Instance.ladderIconSprite;
            }
            else if (Singleton<WPGame>.Instance != null
                && WPGame.GetSpecialMatchType() == SpecialMatchType.CageMatch
                && gemType == GemType.Black)
            {
                // displaying cage icon
                newSprite = Singleton<WPGame>.Instance.cageIconSprite;
            }

            // A new sprite tears down the old icon and both effects before spawning replacements.
            // The icon and initiate effect prefabs are chosen by modifier and the idle effect by
            // gem type, and each is placed at the parent's origin with the prefab's local scale
            // and rotation.
            if (newSprite != modifierSprite)
            {
                modifierSprite = newSprite;
                if (gemModifierIcon != null)
                {
                    GameObject.Destroy(gemModifierIcon.gameObject);
                    gemModifierIcon = null;
                }
                DestroyGemModifierFX();

                if (newSprite != null)
                {
                    var parent = modifierParent != null ? modifierParent : modifierImage.transform.parent;

                    var iconPrefab = Singleton<SharedSpritesHolder>.Instance.GetGemModifierIconPrefab(gemModifier);
                    if (iconPrefab != null)
                    {
                        gemModifierIcon = parent.InstantiateAsChild(iconPrefab) as PZGameGemModifierIcon;
                        if (gemModifierIcon != null)
                        {
                            gemModifierIcon.transform.localPosition = Vector3.zero;
                            gemModifierIcon.transform.localScale = iconPrefab.transform.localScale;
                            gemModifierIcon.transform.localRotation = iconPrefab.transform.localRotation;

                            gemModifierIcon.SetSprite(newSprite);
                        }
                    }

                    GameObject fxPrefab = Singleton<SharedSpritesHolder>.Instance.GetGemModifierInitiateFXPrefab(gemModifier);
                    if (fxPrefab != null)
                    {
                        gemModifierInitiateFX = parent.InstantiateAsChild(fxPrefab);
                        if (gemModifierInitiateFX != null)
                        {
                            gemModifierInitiateFX.transform.localPosition = Vector3.zero;
                            gemModifierInitiateFX.transform.localScale = fxPrefab.transform.localScale;
                            gemModifierInitiateFX.transform.localRotation = fxPrefab.transform.localRotation;
                        }
                    }

                    fxPrefab = Singleton<SharedSpritesHolder>.Instance.GetGemModifierIdleFXPrefab(gemType);
                    if (fxPrefab != null)
                    {
                        gemModifierIdleFX = parent.InstantiateAsChild(fxPrefab);
                        if (gemModifierIdleFX != null)
                        {
                            gemModifierIdleFX.transform.localPosition = Vector3.zero;
                            gemModifierIdleFX.transform.localScale = fxPrefab.transform.localScale;
                            gemModifierIdleFX.transform.localRotation = fxPrefab.transform.localRotation;
                        }
                    }
                }
            }
        }

        if (gemFXMaskImage != null)
        {
            gemFXMaskImage.sprite = gemFXMaskSprite;
        }

        if (submissionModifier != null)
        {
            submissionModifier.SetActive(gemModifier == GemModifier.Submission);
        }
    }

    public virtual void OnBeginTurn()
    {
    }

    public virtual void OnEndTurn(bool matched)
    {
    }

    /// <summary>
    /// Hook run after each completed destination and after a full fall. The base version refreshes
    /// sprites.
    /// </summary>
    public virtual void OnBlockMoved()
    {
        SetupSprite();
    }

    protected virtual void DoDestroyBlock(DestroyType destroyType, bool silent)
    {
        if (silent)
            DestroyImmediate(gameObject);
        else
            Destroy(gameObject);
    }

    public int GetBlockScore(int matchIndex)
    {
        return 100;
    }

    /// <summary>
    /// Treats gem types as bit flags. With block 0b011 and tile 0b010, MatchAny is true (a shared
    /// bit), MatchAll is true (the block holds every tile bit) and ExactMatch is false. With tile
    /// 0b110, MatchAll fails because bit 0b100 is missing. A tile of 0 passes MatchAll but fails
    /// MatchAny, and unknown match types fall through to MatchAny.
    /// </summary>
    public static bool DoBlockColorsMatch(GemType blockColor, GemType tileColor, BlockColorMatchType matchType = BlockColorMatchType.MatchAny)
    {
        switch (matchType)
        {
            case BlockColorMatchType.MatchAll:
                return (blockColor & tileColor) == tileColor;
            case BlockColorMatchType.ExactMatch:
                return blockColor == tileColor;

            default:
            case BlockColorMatchType.MatchAny:
                return (blockColor & tileColor) != 0;
        }
    }

    /// <summary>
    /// Linear blend from C1's palette color toward C2's: percent 0 gives C1, 1 gives C2, and values
    /// outside 0..1 extrapolate. A type with no palette entry, or a zero type, uses white.
    /// </summary>
    public static Color GetTweenedColor(GemType C1, GemType C2, float percent)
    {
        Color col1 = Color.white;
        int index = GetBlockColorIndex(C1);
        if (index >= 0 && index < blockColors.Length)
        {
            col1 = blockColors[index];
        }

        if (C1 == C2)
        {
            return col1;
        }

        Color col2 = Color.white;
        int index2 = GetBlockColorIndex(C2);
        if (index2 >= 0 && index2 < blockColors.Length)
        {
            col2 = blockColors[index2];
        }
        return new Color(col1.r + (col2.r - col1.r) * percent, col1.g + (col2.g - col1.g) * percent, col1.b + (col2.b - col1.b) * percent, col1.a + (col2.a - col1.a) * percent);
    }

    public static Color GetBlockColor(GemType c)
    {
        int num = GetBlockColorIndex(c);
        if (num >= 0 && num < blockColors.Length)
        {
            return blockColors[num];
        }
        return Color.white;
    }

    /// <summary>
    /// Returns the index of the highest set bit, or -1 for zero, by clearing bits from the lowest
    /// upward until the remainder equals the current bit. For 4 it clears bits 0 and 1 and returns
    /// 2. For 6 it also returns 2: clearing bits 0 and 1 leaves 4, which equals 1 &lt;&lt; 2.
    /// </summary>
    private static int GetBlockColorIndex(GemType color)
    {
        int num = 0;
        int num2 = (int)color;
        while (num2 != 0)
        {
            if (num2 == (1 << num))
            {
                return num;
            }
            num2 &= ~(1 << num);
            num++;
        }
        return -1;
    }

    /// <summary>
    /// Returns both springs to rest and cancels any running shake.
    /// </summary>
    public void ResetSprings()
    {
        if (xSpring != null)
        {
            xSpring.Reset();
        }
        if (ySpring != null)
        {
            ySpring.Reset();
        }

        shakeStartTime = -1f;
    }

    /// <summary>
    /// In the base class this is always true, because IsPlayingDestroyAnim returns false;
    /// subclasses that animate destruction change the answer.
    /// </summary>
    public bool IsInPlay()
    {
        return !IsPlayingDestroyAnim();
    }

    /// <summary>
    /// A non-null type changes gemType without reloading sprites or rechecking the modifier, which
    /// ChangeGemType does. Both branches clear the tint override before recoloring.
    /// </summary>
    public void SetColorOverride(GemType? c)
    {
        if (c != null)
        {
            gemType = c.Value;
            this.spriteColorOverride = null;
        }
        else
        {
            this.spriteColorOverride = null;
        }

        DoUpdateSpriteColor();
    }

    protected virtual void PlayDestroyAnim(DestroyType destroyType, bool silent)
    {
        DoDestroyBlock(destroyType, silent);
    }

    protected virtual bool IsPlayingDestroyAnim()
    {
        return false;
    }
    
    /// <summary>
    /// Per-axis product of the block's and its image's local scales; parent scales are not
    /// included.
    /// </summary>
    public Vector3 GetSpriteScale()
    {
        Vector3 scale = transform.localScale;
        if (blockImage != null)
        {
            Vector3 imgScale = blockImage.transform.localScale;
            scale.x *= imgScale.x;
            scale.y *= imgScale.y;
            scale.z *= imgScale.z;
        }
        return scale;
    }

    /// <summary>
    /// Unity calls this whenever the GameObject is destroyed, including through DoDestroyBlock, so
    /// the board hears of every removal.
    /// </summary>
    void OnDestroy()
    {
        if (board != null)
        {
            board.OnDestroyBlock(this);
        }
    }

    public void OnBlockClicked()
    {
    }

    /// <summary>
    /// Removes the held forces. With resetSprings the springs also snap back and any shake stops,
    /// instead of settling over time.
    /// </summary>
    public void CancelDrag(bool resetSprings)
    {
        SetHeld(false);
        if (resetSprings)
        {
            this.ResetSprings();
        }
    }

    /// <summary>
    /// Jumps to the last queued leg's end and empties the queue. Velocity, the landing bounce,
    /// OnBlockMoved and destinationReachedCallback are left alone, unlike a fall that completes in
    /// FixedUpdate.
    /// </summary>
    public void FinishFalling()
    {
        if (fallWaypoints.Count > 0)
        {
            Vector2 endPos = fallWaypoints[fallWaypoints.Count - 1].dest;
            transform.localPosition = new Vector3(endPos.x, endPos.y, transform.localPosition.z);
            fallWaypoints.Clear();
        }
    }
    
    /// <summary>
    /// The countdown label shows the raw counter for Countdown, and for Submission only when param2
    /// holds true; it is hidden for other modifiers. The counter label appears only for Multiplier,
    /// showing the boosted Counter when it is not 1 and no icon sprite for that count can be
    /// loaded. Label colors change only when modifier data exists; otherwise they keep their
    /// previous color.
    /// </summary>
    private void UpdateGemText()
    {
        if (countdownLabel != null)
        {
            switch (gemModifier)
            {
                case GemModifier.Countdown:
                    {
                        countdownLabel.gameObject.SetActive(true);
                        countdownLabel.text = counter.ToString();
                    }
                    break;
                case GemModifier.Submission:
                    if (gemModifierParam2 != null 
                        && gemModifierParam2.GetType() == typeof(bool) 
                        && (bool)gemModifierParam2)
                    {
                        countdownLabel.gameObject.SetActive(true);
                        countdownLabel.text = counter.ToString();
                    }
                    else
                    {
                        countdownLabel.gameObject.SetActive(false);
                    }
                    break;
                case GemModifier.None:
                default:
                    {
                        countdownLabel.gameObject.SetActive(false);
                    }
                    break;
            }
			
			if(gemModifierData != null)
			{
                // Maps the affected side to a player index (Owner to 0, Opponent to 1) and
                // compares it with the owner. Data affecting Opponent on a block owned by 1 gives
                // the owner color; owned by 0, it gives the opponent color. Both, or an owner
                // outside 0..1, gives the both color.
                countdownLabel.color = gemModifierData.affectedPlayer != GemModifierData.AffectedPlayer.Both
                    && ownerPlayerIndex >= 0 && ownerPlayerIndex <= 1
                    ? (gemModifierData.affectedPlayer == GemModifierData.AffectedPlayer.Owner ? 0
                    : (gemModifierData.affectedPlayer == GemModifierData.AffectedPlayer.Opponent ? 1
                    : -1)) == ownerPlayerIndex ? ownerMultiplierColor : opponentMultiplierColor
                    : bothMultiplierColor;
            }
        }

        if (counterLabel != null)
        {
            switch (gemModifier)
            {
                case GemModifier.None:
                    counterLabel.gameObject.SetActive(false);
                    break;
                case GemModifier.Multiplier:
                    {
                        var modifierIconPath = gemModifierData != null ? gemModifierData.GetTexturePath(ownerPlayerIndex, Counter) : null;
                        counterLabel.gameObject.SetActive(Counter != 1
                            && (modifierIconPath == null
                            || (LORNETIAResourceManager.Instance.LoadResource(modifierIconPath, typeof(Sprite)) == null)));
                        counterLabel.text = Counter.ToString();
                    }
                    break;
                default:
                    {
                        var modifierIconPath = gemModifierData != null ? gemModifierData.GetTexturePath(ownerPlayerIndex, Counter) : null;
                        counterLabel.gameObject.SetActive(false);
                    }
                    break;
            }
            
            if (gemModifierData != null)
            {
                counterLabel.color = gemModifierData.affectedPlayer != GemModifierData.AffectedPlayer.Both
                    && ownerPlayerIndex >= 0 && ownerPlayerIndex <= 1
                    ? (gemModifierData.affectedPlayer == GemModifierData.AffectedPlayer.Owner ? 0
                    : (gemModifierData.affectedPlayer == GemModifierData.AffectedPlayer.Opponent ? 1
                    : -1)) == ownerPlayerIndex ? ownerMultiplierColor : opponentMultiplierColor
                    : bothMultiplierColor;
            }
        }
    }

    /// <summary>
    /// Only RandomColor blocks that are not Rainbow reroll. A result of None, Rainbow or the same
    /// type is ignored and reported as false, so true means the type and sprites actually changed.
    /// </summary>
    public bool ChangeToRandomGemType()
    {
        if (gemModifier == GemModifier.RandomColor
            && gemType != GemType.Rainbow)
        {
            var randomGemType = PZGame.GetRandomGemType(gemType);
            switch (randomGemType)
            {
                // illegal values, ignore
                case GemType.None:
                case GemType.Rainbow:
                    break;
                default:
                    // gem type changed
                    if (randomGemType != gemType)
                    {
                        ChangeGemType(randomGemType);
                        return true;
                    }
                    break;
            }
        }

        return false;
    }

    /// <summary>
    /// Modifier validity depends on gemType, so the current modifier is reapplied after the change.
    /// If the new type rejects it, the modifier is cleared to None; if it is accepted, the raw
    /// counter from before is written back so reapplying does not reset it. The old icon, effects
    /// and modifierSprite are cleared first so SetupSprite rebuilds them for the new type.
    /// </summary>
    public void ChangeGemType(GemType newGemType)
    {
        gemType = newGemType;

        if (gemModifierIcon != null)
        {
            GameObject.Destroy(gemModifierIcon.gameObject);
            gemModifierIcon = null;
        }
        DestroyGemModifierFX();

        modifierSprite = null;
        var oldCnt = GetRawCounterCount();

        if (!SetGemModifier(gemModifier, gemModifierParam1, gemModifierParam2, gemModifierAbilityState, ownerPlayerIndex, true))
        {
            SetGemModifier(GemModifier.None, null, null, null, ownerPlayerIndex, true);
        }
        else
        {
            Counter = oldCnt;
        }

        SetupBlockSprites();
    }

    /// <summary>
    /// Loads the icon and blank base sprites for the type's BlockColor, keeping the previous sprite
    /// when a lookup returns null. The FX mask is set only when the gem data names a mask texture.
    /// When the type has no gem data nothing changes, not even the sprite refresh.
    /// </summary>
    public void SetupBlockSprites()
    {
        var gemData = GemDataManager.Instance.GetDataByGemType(gemType);
        if (gemData != null)
        {
            var newSprite = Singleton<SharedSpritesHolder>.Instance.GetIconGemSprite(gemData.BlockColor);
            if (newSprite != null)
            {
                blockSprite = newSprite;
            }

            newSprite = Singleton<SharedSpritesHolder>.Instance.GetBlankGemSprite(gemData.BlockColor);
            if (newSprite != null)
            {
                blockSprite_Blank = newSprite;
            }

            if (!string.IsNullOrEmpty(gemData.TexturePath_FXMask))
            {
                gemFXMaskSprite = Singleton<SharedSpritesHolder>.Instance.GetGemFXMaskSprite(gemData.BlockColor);
            }
            else
            {
                gemFXMaskSprite = null;
            }

            SetupSprite();
        }
    }

    /// <summary>
    /// True if any of the player's abilities whose form color type equals this block's gemType can
    /// be charged by this block. The comparison is exact equality, not bit matching.
    /// </summary>
    public bool CanChargeAbility(int playerIndex)
    {
        var player = Singleton<WPGame>.Instance.Players[playerIndex];
        foreach (var ability in player.AbilitySet)
        {
            if (ability != null
                && ability.Item != null
                && ability.Item.Form != null
                && ability.Item.Form.CType == gemType)
            {
                if(CanChargeAbility(ability))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public bool CanChargeAbility(AbilityState ability = null)
    {
        return CanChargeAbility(gemModifier, ownerPlayerIndex, ability);
    }

    // can destroy blocks charge up the abilities mana
    public bool CanChargeAbility(GemModifier gemModifier, int localOwnerIndex, AbilityState ability = null)
    {
        // A Silenced block charges only when its data does not affect the current player, judged
        // with this owner. Missing data counts as not chargeable.
        if (gemModifier == GemModifier.Silenced)
        {
            var data = GemModifierDataManager.Instance.GetData(gemModifier.ToString(), true);
            return data != null && !data.AffectsPlayer(Singleton<WPGame>.Instance.CurrentPlayer.Type.IntValue, localOwnerIndex);
        }

        // With no ability given, the ability in the HUD's selected slot is checked while one is in
        // use. An ability whose form does not generate MP blocks charging; anything else allows
        // it.
        if (ability == null && Singleton<WPGame>.Instance.usingAbility)
        {
            ability = Singleton<WPGame>.Instance.GetAbilityState(Singleton<BattleHudController>.Instance.SelectedSlot);
        }

        if (ability != null
            && ability.Item != null
            && ability.Item.Form != null
            && !ability.Item.Form.GenerateMP)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Same rule without owner information, so Silenced never charges here.
    /// </summary>
    public static bool CanChargeAbility(GemModifier gemModifier, AbilityState ability = null)
    {
        if (gemModifier == GemModifier.Silenced)
        {
            return false;
        }

        if (ability == null && Singleton<WPGame>.Instance.usingAbility)
        {
            ability = Singleton<WPGame>.Instance.GetAbilityState(Singleton<BattleHudController>.Instance.SelectedSlot);
        }

        if (ability != null
            && ability.Item != null
            && ability.Item.Form != null
            && !ability.Item.Form.GenerateMP)
        {
            return false;
        }

        return true;
    }

    public bool CanBreakPin()
    {
        return CanBreakPin(gemModifier);
    }

    public static bool CanBreakPin(GemModifier gemModifier)
    {
        return true;
    }

    public bool CanBreakSubmission()
    {
        return CanBreakSubmission(gemModifier);
    }

    /// <summary>
    /// Only a Submission block counts as breakable.
    /// </summary>
    public static bool CanBreakSubmission(GemModifier gemModifier)
    {
        switch (gemModifier)
        {
            case GemModifier.Submission:
                return true;
        }

        return false;
    }

    // can destroy blocks deal damage
    public static bool CanDealDamage(GemModifier gemModifier, bool isPlayerAI)
    {
        // Injured deals damage only when isPlayerAI is true, Heal never does, and every other
        // modifier does.
        switch (gemModifier)
        {
            case GemModifier.Injured:
                {
                    // it need only injured modifier because heal modifier block does nothing for AI
                    if (isPlayerAI)
                    {
                        return true;
                    }
                    return false;
                }
        }

        return gemModifier != GemModifier.Injured
            && gemModifier != GemModifier.Heal;
    }

    // can destroy blocks heal
    public bool CanHeal()
    {
        return CanHeal(GetGemModifier());
    }

    /// <summary>
    /// Heal and HealthSteal heal when the pin meter is in use. Under the ladder UI every modifier
    /// except Injured heals, including None.
    /// </summary>
    public static bool CanHeal(GemModifier gemModifier)
    {
        return (Singleton<WPGame>.Instance.IsUsingPinMeter() 
            && (gemModifier == GemModifier.Heal || gemModifier == GemModifier.HealthSteal))
            || (Singleton<WPGame>.Instance.IsUsingLadderUI() 
            && gemModifier != GemModifier.Injured);
    }

    // can gem of this color receive the given modifier?
    public bool CanReceiveGemModifier(GemModifier modifier)
    {
        if (modifier == GemModifier.None)
        {
            return true;
        }

        // Missing data refuses the modifier. The check uses the current gemType, so the type must
        // already be final.
        var data = GemModifierDataManager.Instance.GetData(modifier.ToString(), true);

        // check if owning gem type valid with modifier gem type
        return data != null && data.IsValidGemType(gemType);
    }

    /// <summary>
    /// Uses the block's stored modifier rather than the per-player view, and GetMultiplier for the
    /// current player.
    /// </summary>
    public int CalculateDamage(PlayerState player, GemMatch gemMatch)
    {
        return CalculateDamage(player, gemType, gemModifier, GetMultiplier(), gemMatch);
    }

    /// <summary>
    /// Reads the type, the per-player modifier and the multiplier of one match entry. The override
    /// match, when given, supplies the unique gem types the damage is summed over.
    /// </summary>
    public static int CalculateDamage(PlayerState player, GemMatch gemMatch, int matchIndex, GemMatch gemMatchOverride = null)
    {
        return CalculateDamage(player, gemMatch.GetGemType(matchIndex), gemMatch.GetGemModifier(matchIndex, player.Type.IntValue), gemMatch.GetMultiplier(matchIndex), gemMatchOverride == null ? gemMatch : gemMatchOverride);
    }

    public float CalculateDamage(PlayerState player)
    {
        return CalculateDamage(player, gemType, GetMultiplier(), 0, gemModifier);
    }

    /// <summary>
    /// Order matters, because each step scales the ones before it: stat, BoostController damage
    /// (with an RPS bonus when the feature is on and the wrestler is strong against the opponent),
    /// pin health tier and pin bonus, multiplier, tag overcharge, special match factor, and finally
    /// the damage boost percentages. With stat 100 unchanged by boosts, no pin, multiplier 2,
    /// overcharge 0.5, a ladder match and a 10% boost: 200, then 300, then 750, then 825.
    /// </summary>
    public static float CalculateDamage(PlayerState player, GemType gt, int multiplier, int additionalDamageBoostPercent = 0, GemModifier _gem_mod = GemModifier.None)
    {
        float p_base_damage = player.GetStatForGemType(gt);
        float base_damage = p_base_damage;

        // apply RPS
        int rps_bonus = 0;
        if (WPGame.Feature_RockPaperScissors_Version >= 1)
        {
            WrestlerItem player_wrestler = Singleton<WPGame>.Instance.Players[player.Type.IntValue].Wrestler;
            WrestlerItem opponent_wrestler = Singleton<WPGame>.Instance.Players[player.Type.IntValue == (int)PlayerType.Owner ? (int)PlayerType.Opponent : (int)PlayerType.Owner].Wrestler;

            bool result = RPS.IsStrongAgainst(player_wrestler, opponent_wrestler);
            rps_bonus = result ? (int)RPSDataManager.Instance.GetRPSBonus(player_wrestler.Form.Stables[(int)RPSWrestlerData.StableIndex.BaseStable].ID) : 0;
        }

        base_damage = Singleton<BoostController>.Instance.ApplyDamage(player, base_damage, gt, rps_bonus, _gem_mod);

        // Only the first tier whose threshold HP reaches applies. Below the low threshold no tier
        // multiplier is used, but the pin bonus percent still is.
        if (player.pinned)
        {
            if (player.HP >= player.MaxHP * MiscParams.HighHealthDamageMultiplierThreshold)
            {
                base_damage *= MiscParams.DamageMultiplierHighHealth;
            }
            else if (player.HP >= player.MaxHP * MiscParams.MedHealthDamageMultiplierThreshold)
            {
                base_damage *= MiscParams.DamageMultiplierMedHealth;
            }
            else if (player.HP >= player.MaxHP * MiscParams.LowHealthDamageMultiplierThreshold)
            {
                base_damage *= MiscParams.DamageMultiplierLowHealth;
            }
            base_damage += base_damage * player.GetDamageBonusWhilePinned() * 0.01f;
        }

        // multiplier
        base_damage *= multiplier;

        // tag overcharge
        base_damage += base_damage * Singleton<WPGame>.Instance.GetTagOvercharge(player.Type.IntValue);

        // Special match types
        switch (WPGame.GetSpecialMatchType())
        {
            case SpecialMatchType.Ladder:
                base_damage *= 2.5f;
                break;

            case SpecialMatchType.CageMatch:
                base_damage *= Singleton<WPGame>.Instance.GetCageMatchDamageMultiplier(player.Type);
                break;

            case SpecialMatchType.Hardcore:
                if (gt == Singleton<WPGame>.Instance.hardcoreWeaponGemType)
                {
                    base_damage *= 2f;
                }
                break;
        }

        // apply damage boost after percent modifiers (wrestler, etc) are applied
        int damageBoostPercent = player.CalculateDamageBoostPercent(gt);
        // Added last, so the percentages apply to the already multiplied total rather than to the
        // base stat.
        base_damage += base_damage * (damageBoostPercent + additionalDamageBoostPercent) * 0.01f;

        return base_damage;
    }

    /// <summary>
    /// Sums per-color damage over every unique gem type in the match that shares a bit with this
    /// type, so a type overlapping several listed types collects each. In a ladder match only Black
    /// gems deal damage. The total is truncated to int only at the end.
    /// </summary>
    public static int CalculateDamage(PlayerState player, GemType gemtype, GemModifier modifier, int multiplier, GemMatch gemMatch)
    {
        float dmg = 0;
        bool isOpponentPlayer = false;
        for (int i = 0; i < Singleton<WPGame>.Instance.OpponentPlayers.Length; ++i)
        {
            if (Singleton<WPGame>.Instance.OpponentPlayers[i] == player)
            {
                isOpponentPlayer = true;
                break;
            }
        }
        // don't hurt in ladder match unless it is black gem
        if (!Singleton<WPGame>.Instance.IsUsingLadderUI() || gemtype == GemType.Black)
        {
            // Membership in the opponent players is passed as the AI flag, so Injured blocks deal
            // damage only for opponent players.
            if (CanDealDamage(modifier, isOpponentPlayer))
            {
                var uniqueGemTypes = gemMatch.GetUniqueGemTypes();
                var cnt = uniqueGemTypes.Count;
                for (int i = 0; i < cnt; i++)
                {
                    var gt = uniqueGemTypes[i];
                    if (DoBlockColorsMatch(gemtype, gt, BlockColorMatchType.MatchAny))
                    {
                        dmg += CalculateDamage(player, gt, multiplier, 0, modifier);
                    }
                }
            }
        }
        return (int)dmg;
    }

    public int CalculateHealing(PlayerState player, GemMatch gemMatch)
    {
        return CalculateHealing(player, gemType, GetGemModifier(), gemModifierParam1, gemModifierParam2, gemModifierAbilityState, GetMultiplier(), gemMatch);
    }

    public static int CalculateHealing(PlayerState player, GemMatch gemMatch, int matchIndex, GemMatch gemMatchOverride = null)
    {
        return CalculateHealing(player, gemMatch.GetGemType(matchIndex), gemMatch.GetGemModifier(matchIndex, player.Type.IntValue), gemMatch.GetGemModifierParam1(matchIndex, player.Type.IntValue), gemMatch.GetGemModifierParam2(matchIndex, player.Type.IntValue), gemMatch.GetGemModifierAbilityState(matchIndex, player.Type.IntValue), gemMatch.GetMultiplier(matchIndex), gemMatchOverride == null ? gemMatch : gemMatchOverride);
    }

    /// <summary>
    /// Heal and HealthSteal use the ability's interpolated parameter range when both parameters are
    /// ints and an ability item is present, and the player's stat otherwise; the generated-modifier
    /// spawn mode always uses the stat. Each matching color's amount is scaled by the multiplier
    /// and tag overcharge before summing, and the sum is truncated at the end. Under the ladder UI,
    /// Black gems never heal.
    /// </summary>
    public static int CalculateHealing(PlayerState player, GemType gemtype, GemModifier modifier, object modifierParam1, object modifierParam2, AbilityState modifierAbilityState, int multiplier, GemMatch gemMatch)
    {
        float heal = 0;
        if (CanHeal(modifier))
        {
            if (Singleton<WPGame>.Instance.IsUsingPinMeter() 
                || (Singleton<WPGame>.Instance.IsUsingLadderUI() && gemtype != GemType.Black))
            {
                var uniqueGemTypes = gemMatch.GetUniqueGemTypes();
                var cnt = uniqueGemTypes.Count;
                for (int i = 0; i < cnt; i++)
                {
                    var gt = uniqueGemTypes[i];
                    if (DoBlockColorsMatch(gemtype, gt, BlockColorMatchType.MatchAny))
                    {
                        float healAmount;
                        if (modifier == GemModifier.Heal || modifier == GemModifier.HealthSteal)
                        {
                            if (Singleton<WPGame>.Instance.hasGenModSpawnMode)
                            {
                                healAmount = player.GetStatForGemType(gt);
                            }
                            else
                            {
                                if (modifierParam1 is int && modifierParam2 is int
                                    && modifierAbilityState != null && modifierAbilityState.Item != null)
                                {
                                    healAmount = GetInterpolatedParamsValue((int)modifierParam1, (int)modifierParam2, modifierAbilityState.Item.LevelGrowth);
                                }
                                else
                                {
                                    healAmount = player.GetStatForGemType(gt);
                                }
                            }
                        }
                        else
                        {
                            healAmount = player.GetStatForGemType(gt);
                        }

                        healAmount *= multiplier;
                        // Overcharge is a fraction, not a percent: 0.25 adds a quarter of the
                        // amount.
                        healAmount += healAmount * Singleton<WPGame>.Instance.GetTagOvercharge(player.Type.IntValue);
                        
                        if (Singleton<WPGame>.Instance.IsUsingLadderUI())
                        {
                            healAmount *= 1f;
                        }

                        heal += healAmount;
                    }
                }
            }
        }

        return (int)heal;
    }

    public static bool CanMatchMultipleColors(GemType gt)
    {
        return gt == GemType.Rainbow;
    }

    /// <summary>
    /// Requires an owner, modifier data, and data that reports ownership.
    /// </summary>
    public bool HasOwnership()
    {
        return _ownerPlayerIndex >= 0 && gemModifierData != null && gemModifierData.HasOwnership();
    }

    /// <summary>
    /// For a Trap, takes the trigger name from param2 when the current player is the owner and from
    /// param1 otherwise. It clears the modifier before running the script through the saved ability
    /// state, so the script sees a block without the trap. Nothing runs when the block is unowned,
    /// has no data, the name is empty or unknown, or no ability state was kept.
    /// </summary>
    private void ProcessTrapTrigger()
    {
        // trigger gem trap
        if (this.gemModifier == GemModifier.Trap)
        {
            string triggerToPlay = null;

            if (ownerPlayerIndex >= 0 && gemModifierData != null)
            {
                if (Singleton<WPGame>.Instance.CurrentPlayer.Type.IntValue == ownerPlayerIndex)
                {
                    var ownerTrigger = gemModifierParam2 as string;
                    if (!string.IsNullOrEmpty(ownerTrigger))
                    {
                        triggerToPlay = ownerTrigger;
                    }
                }
                else
                {
                    var opponentTrigger = gemModifierParam1 as string;
                    if (!string.IsNullOrEmpty(opponentTrigger))
                    {
                        triggerToPlay = opponentTrigger;
                    }
                }
            }

            var abilityState = gemModifierAbilityState;

            SetGemModifier(GemModifier.None, null, null, null, -1, true);

            if (!string.IsNullOrEmpty(triggerToPlay)
                && TriggerScriptDataManager.Instance.ContainsKey(triggerToPlay)
                && abilityState != null)
            {
                var triggerScriptData = TriggerScriptDataManager.Instance.GetData(triggerToPlay, true);
                abilityState.CallScriptFunction(ScriptTriggerType.Trap, triggerScriptData, null);
            }
        }
    }

    /// <summary>
    /// Returns true only when the owner actually changes. In that case it refreshes the sprite and
    /// plays match effects on the cell.
    /// </summary>
    public bool SetGemOwner(int ownerplayerindex)
    {
        if (ownerPlayerIndex != ownerplayerindex)
        {
            ownerPlayerIndex = ownerplayerindex;
            this.SetupSprite();

            if (gridCell != null)
            {
                Singleton<BattleHudController>.Instance.InstantiateGemMatchFX(gridCell, DestroyType.None);
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns 0 unless an ability with an item is attached and both parameters are numeric. The
    /// result is min + (max - min) * LevelGrowth, so 4 and 10 at growth 0.25 give 5.5, and callers
    /// truncate that to 5.
    /// </summary>
    public float GetInterpolatedParamsValue()
    {
        if (gemModifierAbilityState != null
            && gemModifierAbilityState.Item != null
            && gemModifierParam1 != null
            && gemModifierParam2 != null
            && (gemModifierParam1.GetType() == typeof(int) || gemModifierParam1.GetType() == typeof(float))
            && (gemModifierParam2.GetType() == typeof(int) || gemModifierParam2.GetType() == typeof(float)))
        {
            var min = (int)gemModifierParam1;
            var max = (int)gemModifierParam2;
            return GetInterpolatedParamsValue(min, max, gemModifierAbilityState.Item.LevelGrowth);
        }

        return 0f;
    }

    private static float GetInterpolatedParamsValue(int min, int max, float levelGrowth)
    {
        return min + (max - min) * levelGrowth;
    }

	/// <summary>
	/// Same survival rule as DestroyBlock, but judged for the given player instead of the current
	/// one.
	/// </summary>
	public bool WillBeDestroyed(int targetPlayerIndex)
	{
		return GetGemModifier(targetPlayerIndex) != GemModifier.Reinforced;
	}
    
    /// <summary>
    /// Rainbow shows a placeholder. Other types show the truncated damage for their own color,
    /// using the current player's multiplier.
    /// </summary>
    public string GetDamageString(PlayerState player)
    {
        if (gemType == GemType.Rainbow)
        {
            return "???";
        }
        else
        {
            return ((int)CalculateDamage(player)).ToString();
        }
    }

    /// <summary>
    /// Stores the raw counter rather than the boosted Counter, so restoring it does not apply the
    /// boost twice.
    /// </summary>
    public PZGameBoard.SavedBlockInfo SaveBlock()
    {
        var block = new PZGameBoard.SavedBlockInfo();
        block.block = this;
        block.gemType = gemType;
        block.modifier = gemModifier;
        block.param1 = gemModifierParam1;
        block.param2 = gemModifierParam2;
        block.abilityState = gemModifierAbilityState;
        block.ownerPlayerIndex = ownerPlayerIndex;
        block.counter = counter;
        return block;
    }

    /// <summary>
    /// Sets the type first, so the modifier's validity check uses the saved type. setupSprite false
    /// writes the owner directly and leaves labels and sprites alone. The saved raw counter then
    /// overwrites whatever SetGemModifier derived. A rejected modifier leaves the previous one in
    /// place, and a null info does nothing.
    /// </summary>
    public void RestoreBlock(PZGameBoard.SavedBlockInfo info)
    {
        if (info != null)
        {
            gemType = info.gemType;

            SetGemModifier(info.modifier, info.param1, info.param2, info.abilityState, info.ownerPlayerIndex, false);

            counter = info.counter;
        }
    }

    /// <summary>
    /// Any running flip is cancelled first, snapping the block back, so each flip starts from the
    /// rest pose.
    /// </summary>
    public void FlipGem(int playerIndex)
    {
        CancelFlipGem();

        flippingGemCoroutine = FlipGemCoroutine(playerIndex);
        if (flippingGemCoroutine != null)
        {
            StartCoroutine(flippingGemCoroutine);
        }
    }

    /// <summary>
    /// On low-end devices the color change is applied at once. Otherwise the gem slides 5 units
    /// outward from the board center, spins about y, recolors at 90 degrees and jumps to 270, spins
    /// on to 360, then slides back. At 150 units/s each slide takes about 0.033 s, and 180 degrees
    /// of spin at 1500 degrees/s take 0.12 s.
    /// </summary>
    private IEnumerator FlipGemCoroutine(int playerIndex)
    {
        flipGemPlayerIndex = playerIndex;

        if (KFFLODManager.IsLowEndDevice())
        {
            origPosBeforeFlipGem = transform.localPosition;
            playerTurnColorScale = board.GetPlayerTurnColorScale(playerIndex);
            UpdateSpriteColor();
        }
        else
        {
            var angle = 0f;
            var offsetAmount = 0f;
            var v = Vector3.zero;
            var offset = Vector3.zero;
            origPosBeforeFlipGem = transform.localPosition;

            var center = Vector3.zero;

            // The center lies halfway between the two middle cells when a dimension is even, and
            // at the middle cell when it is odd, using row 0 for x and column 0 for y. Width 8
            // averages columns 3 and 4.
            if (board.gridWidth % 2 == 0)
            {
                center.x = board.GetGridCell(board.gridWidth / 2 - 1, 0).transform.position.x
                    + (board.GetGridCell(board.gridWidth / 2, 0).transform.position.x - board.GetGridCell(board.gridWidth / 2 - 1, 0).transform.position.x) * 0.5f;
            }
            else
            {
                center.x = board.GetGridCell(board.gridWidth / 2, 0).transform.position.x;
            }

            if (board.gridHeight % 2 == 0)
            {
                center.y = board.GetGridCell(0, board.gridHeight / 2).transform.position.y
                    + (board.GetGridCell(0, board.gridHeight / 2 - 1).transform.position.y - board.GetGridCell(0, board.gridHeight / 2).transform.position.y) * 0.5f;
            }
            else
            {
                center.y = board.GetGridCell(0, board.gridHeight / 2).transform.position.y;
            }

            var dir = (transform.position - center).normalized;

            while (offsetAmount < 5f)
            {
                offsetAmount += Time.deltaTime * 150f;
                if (offsetAmount > 5f)
                {
                    offsetAmount = 5f;
                }
                offset = dir * offsetAmount;
                transform.localPosition = origPosBeforeFlipGem + offset;
                yield return null;
            }

            while (angle < 90f)
            {
                angle += Time.deltaTime * 1500f;
                if (angle >= 90f)
                {
                    angle = 270f + (angle - 90f);
                    playerTurnColorScale = board.GetPlayerTurnColorScale(playerIndex);
                    UpdateSpriteColor();
                }
                v.y = angle;
                transform.localEulerAngles = v;
                yield return null;
            }

            while (angle < 360f)
            {
                angle += Time.deltaTime * 1500f;
                if (angle >= 360f)
                {
                    angle = 360f;
                }
                v.y = angle;
                transform.localEulerAngles = v;
                yield return null;
            }

            while (offsetAmount > 0)
            {
                offsetAmount -= Time.deltaTime * 150f;
                if (offsetAmount < 0)
                {
                    offsetAmount = 0;
                }
                offset = dir * offsetAmount;
                transform.localPosition = origPosBeforeFlipGem + offset;
                yield return null;
            }
        }

        // Both branches end at the rest pose and clear the handle, which is what IsFlippingGem
        // reports.
        transform.localPosition = origPosBeforeFlipGem;
        transform.localEulerAngles = Vector3.zero;
        flippingGemCoroutine = null;
    }

    public bool IsFlippingGem()
    {
        return flippingGemCoroutine != null;
    }

    /// <summary>
    /// Stops the coroutine and restores position and rotation but not the brightness. If the flip
    /// had not yet reached the recolor point, the old color remains.
    /// </summary>
    public void CancelFlipGem()
    {
        if (flippingGemCoroutine != null)
        {
            StopCoroutine(flippingGemCoroutine);
            flippingGemCoroutine = null;

            transform.localPosition = origPosBeforeFlipGem;
            transform.localEulerAngles = Vector3.zero;
        }
    }

    /// <summary>
    /// Destroys the spawned initiate and idle effects and clears both references, so SetupSprite
    /// and ChangeGemType can spawn fresh ones.
    /// </summary>
    public void DestroyGemModifierFX()
    {
        if (gemModifierInitiateFX != null)
        {
            GameObject.Destroy(gemModifierInitiateFX);
            gemModifierInitiateFX = null;
        }

        if (gemModifierIdleFX != null)
        {
            GameObject.Destroy(gemModifierIdleFX);
            gemModifierIdleFX = null;
        }
    }

    /// <summary>
    /// Replaces a Submission with the player's configured replacement modifier and parameters,
    /// owned by the other player; the current ability state is kept. If SetGemModifier refuses the
    /// replacement, the Submission stays.
    /// </summary>
    public void RemoveSubmissionMod(PlayerState player) 
    {
        if (gemModifier == GemModifier.Submission) 
        {
            var otherPlayerIndex = player.Type.IntValue == 0 ? 1 : 0;
            SetGemModifier(player.submissionReplaceGemModifier, player.submissionReplaceGemModifierParam1, player.submissionReplaceGemModifierParam2, gemModifierAbilityState, otherPlayerIndex, true);
        }
    }
}
