/*
 * Drives the player camera. In normal play it applies clamped vertical mouse look and feeds a sway
 * value to the animator; in spectator mode it flies freely. ToggleZoom divides both cameras' field
 * of view and the look sensitivity by ten, and it writes the same sensitivity into playercontrol.
 * Start reads the settings from PlayerPrefs.
 */
using UnityEngine;

public class cameraControl : MonoBehaviour
{
    public Vector3 v3Rotate;
    public float sensitivity;
    private float startSense;
    private float min = -85;
    private float max = 85;
    private Vector3 moveSpeed;
    private Vector3 liftSpeed;
    private playercontrol pc;
    public Camera cam;
    public Camera fpCam;
    private float startFOV;
    public Animator anim;
    private int invert;
    public bool zoom;
    private float specSpeed;

    private void Awake()
    {
        fpCam.depthTextureMode = DepthTextureMode.None;
    }

    // Start is called before the first frame update
    void Start()
    {
        // A stored 0, which GetInt also returns for a missing key, keeps normal look; only
        // negative values invert the vertical axis.
        if (PlayerPrefs.GetInt("invertLook") >= 0)
        {
            invert = 1;
        }
        else
        {
            invert = -1;
        }
        sensitivity = PlayerPrefs.GetFloat("sensitvity");
        startSense = sensitivity;
        startFOV = cam.fieldOfView;
        pc = transform.parent.GetComponent<playercontrol>();
        gameObject.GetComponent<UnityStandardAssets.ImageEffects.SunShafts>().sunTransform = GameObject.FindGameObjectWithTag("sun").transform;
    }

    public void ToggleZoom()
    {
        zoom = !zoom;
        if (zoom)
        {
            // Both states are computed from the saved starting values, so repeated toggles never
            // compound: a 60 degree view becomes 6 and returns to exactly 60.
            sensitivity = startSense / 10;
            cam.fieldOfView = startFOV / 10;
            fpCam.fieldOfView = startFOV / 10;
            pc.sensitvity = startSense / 10;
        }
        else
        {
            sensitivity = startSense;
            cam.fieldOfView = startFOV;
            fpCam.fieldOfView = startFOV;
            pc.sensitvity = startSense;
        }
    }

    public void UnZoom()
    {
        if (zoom)
        {
            ToggleZoom();
        }
    }

    void FixedUpdate()
    {
        if (pc.spectating && Cursor.lockState == CursorLockMode.Locked)
        {
            // Pitch turns about the camera's own axis and yaw about world up, so free flight does
            // not build up roll.
            transform.Rotate(new Vector3(-Input.GetAxis("Mouse Y") * sensitivity * Time.fixedDeltaTime * invert, 0), Space.Self);
            transform.Rotate(new Vector3(0, Input.GetAxis("Mouse X") * sensitivity * Time.fixedDeltaTime, 0), Space.World);
            if (Input.GetButton("lmb"))
            {
                specSpeed = 30f;
            }
            else
            {
                specSpeed = 14f;
            }
            // Lerping by 0.1 each fixed step eases speed toward the input, which gives short
            // acceleration and drift. Horizontal motion follows the view, while lift stays on
            // world up.
            moveSpeed = Vector3.Lerp(moveSpeed, new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical")) * Time.fixedDeltaTime * specSpeed, 0.1f);
            liftSpeed = Vector3.Lerp(liftSpeed, new Vector3(0, Input.GetAxis("Jump"), 0) * Time.fixedDeltaTime * specSpeed, 0.1f);
            transform.Translate(moveSpeed, Space.Self);
            transform.Translate(liftSpeed, Space.World);
        }
        else if(!pc.lookOverride && Cursor.lockState == CursorLockMode.Locked)
        {
            float yDif = Input.GetAxis("Mouse Y") * sensitivity * invert;

            // Only pitch is handled here, kept within -85 to 85 degrees; it is applied negated,
            // and only while the cursor is hidden.
            v3Rotate.x += yDif * Time.fixedDeltaTime;
            v3Rotate.x = Mathf.Clamp(v3Rotate.x, min, max);
            if (!Cursor.visible)
            {
                anim.SetFloat("sway_vert", Mathf.Lerp(anim.GetFloat("sway_vert"), yDif/1000, 0.1f));
                transform.localEulerAngles = -v3Rotate;
            }
        }
    }
}
