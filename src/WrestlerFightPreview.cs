/*
 * Scene-side controls for the fight preview: quality and shadow setup on Awake, mirroring of the
 * camera rig and the environment, and shared facing for the wrestler spawn points.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class WrestlerFightPreview : Singleton<WrestlerFightPreview>
{
    [SerializeField]
    public GameObject previewScreen;
    [SerializeField]
    public Transform[] WrestlerSpawnPoints;
    [SerializeField]
    public GameObject EnvironmentObj;
    [SerializeField]
    public Light mainLight;

    public float wrestler_anim_skip_value = 0.1f;
    private void Awake()
    {
        // Devices not flagged as low-end get quality level 1 with very high shadow resolution;
        // low-end devices lose main-light shadows instead.
        if(!KFFLODManager.IsLowEndDevice())
        {
            UnityEngine.QualitySettings.SetQualityLevel(1);
            UnityEngine.QualitySettings.shadowResolution = UnityEngine.ShadowResolution.VeryHigh;
        }
        else
        {
            mainLight.shadows = UnityEngine.LightShadows.None;
        }
    }

    public Animator GetEnvironmentAnim()
    {
        return EnvironmentObj.GetComponent(typeof(Animator)) as Animator;
    }
    public void FlipCamera( bool flip )
    {
        // A Z scale of -1 on the camera's flip parent mirrors the view front to back.
        float z = flip ? -1f : 1f;
        CamAttributes camAttributes = Singleton<WrestlerFightCamera>.Instance.GetCamAttributes();
        camAttributes.CamFlipParent.SetLocalScaleZ(z);
    }

    public void FlipEnvironment(bool flip)
    {
        if(EnvironmentObj == null)
        {
            return;
        }
        // Negating both X and Z scale equals a 180° turn about Y, so the environment turns around
        // without being mirrored.
        float zValue = flip ? -1f : 1f;
        EnvironmentObj.transform.SetLocalScaleZ(zValue);
        EnvironmentObj.transform.SetLocalScaleX(zValue);
    }

    public void ResetWrestlerRotationsOnTurn()
    {
        Quaternion newQ = Quaternion.Euler(Vector3.zero);
        // Assumes at least two spawn points, and both get the same rotation.
        WrestlerSpawnPoints[1].localRotation = WrestlerSpawnPoints[0].localRotation = newQ;

    }

    public void SetWrestlersRotation(int player_index)
    {
        // The user index faces 0°, and any other index turns both wrestlers 180° about Y.
        Quaternion newQ = (player_index == (int)PlayerType.User) ? Quaternion.Euler(Vector3.zero) : Quaternion.Euler(new Vector3(0f, 180f, 0f));
        WrestlerSpawnPoints[1].localRotation = WrestlerSpawnPoints[0].localRotation = newQ;
    }
}
