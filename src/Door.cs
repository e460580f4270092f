/*
 * Team-gated door. Activation flips its state locally and sends the new state through the
 * activator's command object, and each frame an animator float eases toward that state.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Door : Activatable {

    bool _isActive = false;
    public Animator a;
    public bool isActive
    {
        get { return _isActive; }
        set { _isActive = value; }
    }
    int activeHash;
    public override void Awake()
    {
        base.Awake();
        activeHash = Animator.StringToHash("active");
    }

    void Update () {
        // CompareTo yields 1 when active and -1 when not, so "active" moves about 0.67 per second
        // within [-1, 1]; a full swing from -1 to 1 takes three seconds.
        a.SetFloat(activeHash, Mathf.Clamp(a.GetFloat(activeHash) + isActive.CompareTo(!isActive) * Time.deltaTime / 1.5f,-1,1));
    }

    public override string GetNote() {
       
        // Only players on the ship's team can use the door; others see "Locked", and their
        // Activate does nothing.
        bool t = (sm.team == playercontrol.localPC.GetComponent<playerHP>().team);
        if (t) {
            if (isActive)
                return "Close";
            else
                return "Open";
        } else
            return "Locked";
    }
    public override void Activate(GameObject activator) {
        bool t = (sm.team == playercontrol.localPC.GetComponent<playerHP>().team);
        if (t) {
            if (!isActive) {
                activator.transform.root.gameObject.GetComponent<commands>().CallCmdSendDoorState(gameObject, true); 
                isActive = true;
            } else if (isActive) {
                activator.transform.root.gameObject.GetComponent<commands> ().CallCmdSendDoorState (gameObject, false);
                    isActive = false;
                }
        }
    }
}
