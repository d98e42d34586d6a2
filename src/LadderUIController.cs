/*
 * Shows each of the first two players' lost health as a scrollbar position. Each frame, Update
 * recomputes every bar's target from HP and writes the bar's current eased position. FixedUpdate
 * then moves that position a fraction of the way toward the target on each physics step. Init must
 * run first, since it either activates the object or destroys it.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class LadderUIController : MonoBehaviour 
{
    [System.Serializable]
    public class ScrollbarInfo
    {
        public Scrollbar scrollbar;
        public float currentPosition = 0.5f;
        public float destPosition = 0.5f;
    }
    public ScrollbarInfo[] scrollbarInfo;

    /// <summary>
    /// Cached on first access by searching the scene, so later reads skip the search.
    /// </summary>
    private static LadderUIController the_instance;
    public static LadderUIController Instance
    {
        get
        {
            if (the_instance == null)
            {
                the_instance = GameObject.FindObjectOfType<LadderUIController>();
            }
            return the_instance;
        }
    }

	public void Init () 
    {
        if (Singleton<WPGame>.Instance.IsUsingLadderUI())
        {
            gameObject.SetActive(true);
        }
        else
        {
            GameObject.Destroy(gameObject);
        }
	}

    void Update()
    {
        if (gameObject.activeInHierarchy)
        {
            UpdateLadderUI();
        }
    }

    void FixedUpdate()
    {
        if (gameObject.activeInHierarchy)
        {
            foreach (ScrollbarInfo info in scrollbarInfo)
            {
                if (info.currentPosition != info.destPosition)
                {
                    // Each step covers 8% of the remaining gap: from 0.5 toward 0.0 it goes 0.5 →
                    // 0.46 → 0.4232, slowing as it nears the target.
                    float speed = 0.08f;
                    // Without this snap distance the exponential approach would only get closer to
                    // the target and never equal it.
                    float destOffThresh = 0.002f;
                    float dmPos = info.destPosition - info.currentPosition;
                    float nextxpos = info.currentPosition;
                    if (Mathf.Abs(dmPos) <= destOffThresh)
                    {
                        nextxpos = info.destPosition;
                    }
                    else
                    {
                        nextxpos += dmPos * speed;
                    }

                    info.currentPosition = nextxpos;
                    if (Mathf.Abs(info.destPosition - info.currentPosition) <= destOffThresh)
                    {
                        info.currentPosition = info.destPosition;
                        UpdateUIElements(info);
                    }
                }
            }
        }
    }

    public void UpdateLadderUI()
    {
        WPGame game = Singleton<WPGame>.Instance;
        if (game == null || game.Players == null || game.Players.Length < 2 )
        {
            return;
        }
        PlayerState p1 = game.Players[ 0 ];
        PlayerState p2 = game.Players[ 1 ];
        for ( int i = 0; i < scrollbarInfo.Length; ++i )
        {
            ScrollbarInfo info = scrollbarInfo[i];
            // Bar 0 tracks the second player; every later bar tracks the first.
            PlayerState playerState = i == 0 ? p2 : p1;
            // The int casts drop fractional HP before dividing, so HP 30.7 of 100 counts as 30 and
            // gives a position of 0.7.
            float pHP = ( int ) playerState.HP;
            float pHPMax = ( int ) playerState.MaxHP;

            info.destPosition = 1.0f - pHP / pHPMax;
            UpdateUIElements( info );
        }
    }

    private void UpdateUIElements( ScrollbarInfo info )
    {
        if ( info != null && info.scrollbar != null )
        {
            // This writes the eased position, not the target, so the bar moves smoothly.
            info.scrollbar.value = info.currentPosition;
        }
    }
}
