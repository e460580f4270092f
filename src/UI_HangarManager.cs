/*
 * Drives an animated tooltip for the selected hangar part. UpdateToolTips records the part and
 * sets flags for whether the tip should open. Update moves the blend value t up while the tip is
 * open and down otherwise. Only when t falls to zero after a new selection does PopulateToolTip
 * fill the text fields, so the tip closes fully before its contents change and then reopens.
 * Pressure percentages are measured against the total pressure of the garage component fetched in
 * Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_HangarManager : MonoBehaviour
{
    #region Variables

    #region General Variables

    /// <summary>
    /// Static handle set in Awake, so other code reaches the most recently awakened instance
    /// through it.
    /// </summary>
    public static UI_HangarManager HangarHUD;
    #endregion

    #region PartToolTip

    public Animator a;
    garage g;
    private int TipTypeHash, MoreInfoHash, CycleTipsHash;
    public UnityEngine.UI.Text partName, e0, e0l, e1, e1l, e2, e2l, e3, e3l;
    /// <summary>
    /// Indexed by a part's ttType to give the animator's TipType value; a ttType outside 0..3
    /// throws in PopulateToolTip.
    /// </summary>
    private int[] toolTipBoxesRequired = { 0, 1, 1,3 };

    #endregion

    private bool newPart, open, reset;
    private GameObject currentPart;
    public float speed;
    /// <summary>
    /// Blend value sent to the animator each frame, kept between -0.25 and 1 by Update.
    /// </summary>
    float t=0;
    #endregion

    #region Unity Overrides

    void Awake()
    {
        HangarHUD = this;

        TipTypeHash = Animator.StringToHash("TipType");
        CycleTipsHash = Animator.StringToHash("Blend");
    }

    // Use this for initialization
    void Start()
    {
        g = garage.garageObj.GetComponent<garage>();
    }

    /// <summary>
    /// Only a part with a cubeProps component opens the tip, and it also forces a close-and-refill.
    /// The fields are filled later by Update, not here.
    /// </summary>
    public void UpdateToolTips(GameObject part)
    {
        if (part != null)
        {
            if (part.GetComponent<cubeProps>())
            {
                open = true;
                reset = true;
                newPart = true;
            }
            else
                open = false;
        }
        else
            open = false;
        currentPart = part;
    }

    public void PopulateToolTip(GameObject part)
    {
        if (part == null)
            return;
        cubeProps p = part.GetComponent<cubeProps>();
        if (p == null)
            return;
        a.SetInteger(TipTypeHash, toolTipBoxesRequired[p.ttType]);
        // Cases fall through with goto. Type 3 fills the group rows and then runs case 1. Types 1
        // and 2 fill row 1 and then run case 0. Case 0 sets the name and mass for every type.
        switch (p.ttType)
        {
            case 3:
                e2l.text = "Weapon Group";
                e3l.text = "Group % Pressure Draw";

                e2.text = p.groupNum.ToString();

                // Sums pressureDraw over groupable parts in this part's group; for example, draws
                // of 10 and 15 against a total of 100 show as "25.0%".
                int pressure = 0;
                foreach (cubeProps c in g.partsThatExist)
                {
                    if (c.groupable & c.groupNum == p.groupNum)
                        pressure += c.pressureDraw;
                }

                e3.text = ((float)pressure / g.totalPressure).ToString("P1");
                // The displayed group number counts from 1, so group 0 shows as 1.
                e2.text = (p.groupNum + 1).ToString();
                goto case 1;
            case 2:
                e1.text = ((float)p.pressure / g.totalPressure).ToString("P1");
                e1l.text = "% Max Pressure";
                goto case 0;
            case 1:
                // With no total pressure, the word is shown instead of a ratio.
                if (g.totalPressure > 0)
                    e1.text = ((float)p.pressureDraw / g.totalPressure).ToString("P1");
                else
                    e1.text = "Infinity";
                e1l.text = "% Pressure Draw";
                goto case 0;
            case 0:
                partName.text = p.name;
                e0.text = p.mass.ToString();
                e0l.text = "Mass";
                break;
        }
    }
    #endregion

    #region Radial Tooltips

    private void Update()
    {
        // The tip opens at half the closing speed. While reset is set, the tip keeps closing even
        // if open is true.
        if (open & !reset)
            t += Time.deltaTime*speed/2f;
        else
        {
            t -= Time.deltaTime*speed;
            // Once the tip is fully closed, a pending new part is filled in, and the tip climbs
            // back on the following frames.
            if (t <= 0)
            {
                reset = false;
                if (newPart)
                {
                    newPart = false;
                    PopulateToolTip(currentPart);
                }
            }
        }
        // A tip that stays closed can sink to -0.25, which delays reopening slightly.
        t = Mathf.Clamp(t, -0.25f, 1);
        a.SetFloat(CycleTipsHash, t);
    }
    #endregion
}
