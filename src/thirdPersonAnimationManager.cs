/*
 * Grounds a third-person character and relays animation state. Each Update, when foot controllers
 * are set, it blends foot IK in while standing and casts a short ray down from each foot onto
 * layers 0 and 8. Each IK target goes to the hit height, or a default point, plus heel, and the
 * animator Height comes from the right foot's distance. The body eases toward the lower foot.
 * Other scripts call the public methods to set animator parameters and to show the held tool's
 * model.
 */
using UnityEngine;

public class thirdPersonAnimationManager : MonoBehaviour
{
    private Animator skeleton;
    public GameObject[] tools;
    private GameObject activeTool;

    public float heel;
    public GameObject armature;
    public float tranSpeed;
    public playerIK rFootController;
    public Transform rFootIK;
    public Transform rFoot;
    public playerIK lFootController;
    public Transform lFootIK;
    public Transform lFoot;

    public GameObject shoulderPad;
    public GameObject mustache;

    [SerializeField]
    private float footToHead;
    [SerializeField]
    private float upperBound;
    [SerializeField]
    private float lowerBound;
    private Vector3 leftFootStartPos;
    private Vector3 rightFootStartPos;

    public Renderer[] ColorableRends;

    [SerializeField]
    private AnimationCurve crouchCurve;
    [SerializeField]
    private Vector3 rightFootDefault;
    [SerializeField]
    private Vector3 leftFootDefault;

    // Use this for initialization
    void Start()
    {
        skeleton = GetComponent<Animator>();
        // Start positions are restored each frame before raycasting, so IK targets never
        // accumulate offsets.
        leftFootStartPos = lFootIK.localPosition;
        rightFootStartPos = rFootIK.localPosition;
    }

    // Update is called once per frame
    void Update()
    {
        if (rFootController != null)
        {
            plantFeet();
        }
    }

    private void plantFeet()
    {
        // True if either ray hits. Just below, IK blends in while the character stands still and
        // out while it moves.
        bool pointsFound = false;

        //the ik is actually moving towards its position, so i need to set its position to the start and then
        //bring it back up.

        toggleIK(!skeleton.GetBool("isMoving"));
        rFootIK.localPosition = rightFootStartPos;


        RaycastHit RtargetPoint;
        // The ray starts 0.05 ahead of the foot along the body's forward and reaches 1 unit down,
        // ignoring triggers.
        pointsFound |= Physics.Raycast(
            new Ray(
                rFootController.transform.position + transform.forward * .05f,
                Vector3.down),
            out RtargetPoint,
            1f, 1 << 8 | 1 << 0, //looks only at default mask and island mask
            QueryTriggerInteraction.Ignore
            );
        // A foot whose ray misses stands at its default, as when both miss below.
        if (RtargetPoint.collider == null)
            RtargetPoint.point = transform.TransformPoint(rightFootDefault);
        // Only height follows the ground: x and z stay at the restored start, and y becomes the
        // hit height plus heel.
        rFootIK.transform.position = new Vector3(rFootIK.position.x, RtargetPoint.point.y + heel, rFootIK.position.z);
        // On a miss the normal stays the zero vector.
        rFootController.footNorm = RtargetPoint.normal;
        // A miss leaves distance 0, so it and any hit closer than 0.1 read as 1, the full ray
        // length; only the right distance feeds the crouch curve.
        if (RtargetPoint.distance < .1f)
            RtargetPoint.distance = 1;

        lFootIK.localPosition = leftFootStartPos;

        //the ik is actually moving towards its position, so i need to set its position to the start and then
        //bring it back up.
        RaycastHit LtargetPoint;
        pointsFound |= Physics.Raycast(
            new Ray(
                lFootController.transform.position + transform.forward * .05f,
                Vector3.down),
            out LtargetPoint,
            1f, 1 << 8 | 1 << 0, //looks only at default mask and island mask
            QueryTriggerInteraction.Ignore
            );
        if (LtargetPoint.collider == null)
            LtargetPoint.point = transform.TransformPoint(leftFootDefault);
        lFootIK.transform.position = new Vector3(lFootIK.position.x, LtargetPoint.point.y + heel, lFootIK.position.z);
        lFootController.footNorm = LtargetPoint.normal;
        if (LtargetPoint.distance < .1f)
            LtargetPoint.distance = 1;

        // Both rays missed: both feet go to their defaults and Height uses a fixed 0.3.
        if (!pointsFound)
        {
            //use default vectors
            RtargetPoint.point = transform.TransformPoint(rightFootDefault);
            rFootIK.transform.position = new Vector3(rFootIK.position.x, RtargetPoint.point.y + heel, rFootIK.position.z);
            rFootController.footNorm = RtargetPoint.normal;

            LtargetPoint.point = transform.TransformPoint(leftFootDefault);
            lFootIK.transform.position = new Vector3(lFootIK.position.x, LtargetPoint.point.y + heel, lFootIK.position.z);
            lFootController.footNorm = LtargetPoint.normal;

            skeleton.SetFloat("Height", .3f);

        }
        else
        {
            // If only the left ray hit, the right distance was set to 1 above, so the curve is
            // read at 1.
            skeleton.SetFloat("Height", crouchCurve.Evaluate(RtargetPoint.distance));

        }

        // Body height follows whichever foot point is lower; on a tie the left is used, with the
        // same result.
        if (RtargetPoint.point.y < LtargetPoint.point.y)
        {
            Vector3 target = transform.position;
            target.y = (RtargetPoint.point.y) + footToHead;
            // Lerp by 0.9 * deltaTime smooths exponentially: at 60 fps about 1.5% of the gap
            // closes each frame.
            transform.position = Vector3.Lerp(transform.position, target, .9f * Time.deltaTime);
            Vector3 local = transform.localPosition;
            local.y = Mathf.Clamp(local.y, lowerBound, upperBound);
            // Scaling by Vector3.up zeroes local x and z, so the body stays over its parent's
            // origin: local (0.1, 2, 0.3) with bounds -0.5..0.5 becomes (0, 0.5, 0).
            transform.localPosition = Vector3.Scale(local, Vector3.up);
        }
        else
        {
            Vector3 target = transform.position;
            target.y = (LtargetPoint.point.y) + footToHead;
            transform.position = Vector3.Lerp(transform.position, target, .9f * Time.deltaTime);

            Vector3 local = transform.localPosition;
            local.y = Mathf.Clamp(local.y, lowerBound, upperBound);

            transform.localPosition = Vector3.Scale(local, Vector3.up);

        }
    }

    /// <summary>
    /// Moves both transitions by tranSpeed per second: tranSpeed 2 goes from 0 to 1 in 0.5 s; no
    /// clamp is applied here.
    /// </summary>
    private void toggleIK(bool state)
    {
        if (state)
        {
            rFootController.transition += tranSpeed * Time.deltaTime;
            lFootController.transition += tranSpeed * Time.deltaTime;
        }
        else
        {
            rFootController.transition -= tranSpeed * Time.deltaTime;
            lFootController.transition -= tranSpeed * Time.deltaTime;
        }

    }

    public void setWalkingState(bool isWalking)
    {
        // Guarded because callers may arrive before Start caches the animator or before it is
        // initialized.
        if (skeleton != null && skeleton.isInitialized)
        {
            skeleton.SetBool("isMoving", isWalking);
        }
    }

    /// <summary>
    /// Grip gets the tool's gripMode, or -1 when releasing; toolToGrip must index tools when state
    /// is true.
    /// </summary>
    public void rightHandGrip(bool state, int toolToGrip)
    {
        if (state)
            skeleton.SetInteger("Grip", tools[toolToGrip].GetComponent<toolBase>().gripMode);
        else
            skeleton.SetInteger("Grip", -1);


        if (state)
        {
            // Only one tool model is shown: the previous one is hidden first.
            if (activeTool != null)
                activeTool.SetActive(false);

            tools[toolToGrip].SetActive(true);
            activeTool = tools[toolToGrip];
        }
        else
        {
            // Releasing hides every tool model, but only if one was active.
            if (activeTool != null)
            {
                foreach (GameObject t in tools)
                {
                    t.SetActive(false);
                }
                activeTool = null;
            }
        }
    }
    public void FireRevolver(Vector3 hp)
    {
        skeleton.SetTrigger("Primary Attack");
        // The active tool must carry a Revolver component.
        activeTool.GetComponent<Revolver>().FireEffects(hp);
    }

    public void overheadSwing()
    {
        skeleton.SetTrigger("Primary Attack");
    }

    public void rightSwing()
    {
        skeleton.SetTrigger("Secondary Attack");
    }

    public void setLean(float rot)
    {
        if (skeleton != null && skeleton.isInitialized)
        {
            skeleton.SetFloat("lean", rot);
        }
    }
}
