/*
 * On Awake, caches a wrestler rig's Animator, head and pelvis objects, child renderers and strike
 * exclusion component, then copies four Animator parameters into public fields. Update repeats
 * that copy each frame. When Player_Index differs from the previous frame's value, it fetches the
 * current game state if a WPGame instance exists, then records the new index.
 */
using UnityEngine;

public class WrestlerModel : MonoBehaviour
{
    private float prevIndex;
    public  float index;
    public  int   id;
    public  float type;
    public  int   position;

    public UnityEngine.Animator animator { get; private set; }
    public GameObject head    { get; private set; }
    public GameObject pelvis  { get; private set; }
    public Renderer[] renderers { get; private set; }
    public StrikeExclusionScript exclusion { get; private set; }

	public void Awake ()
    {
        animator = GetComponent(typeof(UnityEngine.Animator)) as Animator;
        head     = gameObject.FindInChildren("Puppet_Head");
        pelvis   = gameObject.FindInChildren("Puppet_Pelvis");
        renderers = gameObject.GetComponentsInChildren<Renderer>();
        exclusion = GetComponent(typeof(StrikeExclusionScript)) as StrikeExclusionScript;

        GetIndexStatus();
        // Seeding prevIndex after the first read stops Update from treating the starting index as
        // a change.
        prevIndex = index;
    }

    void Update ()
    {
        GetIndexStatus();
        if (prevIndex != index) // changed
        {
            if (Singleton<WPGame>.HasInstance)
            {
                var gs = Singleton<WPGame>.Instance.GetCurrentGameState();
            }
            prevIndex = index;
        }
    }

    void GetIndexStatus ()
    {
        // While the Animator is disabled, the fields keep their last values, so no index change is
        // detected.
        if (animator.enabled)
        {
            index     = animator.GetFloat("Player_Index");
            id        = animator.GetInteger("Player_ID");
            type      = animator.GetFloat("Idle_Type");
            position  = animator.GetInteger("Idle_Type_Position");
        }
    }
}
