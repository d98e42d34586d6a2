/*
 * Finds its Camera and the board at Start, then calls Setup each frame until the camera's
 * orthographic size is positive, at which point the board is told setup is done. Every frame it
 * also copies this object's local position, rotation, scale and orthographic size onto each
 * non-null camera in copies.
 */
using UnityEngine;

public class PZGameCamera : MonoBehaviour
{
    public Camera theCamera { get; private set; }

    private static PZGameCamera the_instance;
    public static PZGameCamera Instance
    {
        get
        {
            // Found lazily on first access and cached; it stays null if no instance exists yet.
            if (the_instance == null)
                the_instance = FindObjectOfType<PZGameCamera>();

            return the_instance;
        }
    }

    /// <summary>
    /// Cameras kept in sync with this one in Update.
    /// </summary>
    public Camera[] copies;

    // Start is called before the first frame update
    void Start()
    {
        board = FindObjectOfType<PZGameBoard>();
        theCamera = GetComponent<Camera>();
    }

    private PZGameBoard board;
    private bool gotBounds;
    private const float DEFAULT_ORTHOGRAPHIC_SIZE = 284.16f;

    // Update is called once per frame
    void Update()
    {
        // Setup keeps retrying until a positive size is seen, so OnCameraSetupDone runs once.
        if(!gotBounds)
            Setup();


        if (theCamera != null)
        {
            foreach (Camera c in copies)
            {
                if (c != null)
                {
                    c.transform.localPosition = transform.localPosition;
                    c.transform.localRotation = transform.localRotation;
                    c.transform.localScale = transform.localScale;
                    c.orthographicSize = theCamera.orthographicSize;
                }
            }
        }
    }

    public void Setup()
    {
        if (board != null && theCamera != null)
        {
            // Needs both the board and the camera. A size of 0 or less leaves gotBounds false for
            // another try.
            gotBounds = (theCamera.orthographicSize > 0);

            if (gotBounds)
            {
                board.OnCameraSetupDone();
            }
        }
    }
}
