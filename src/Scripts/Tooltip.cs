/*
 * Shows world-space text tooltips. The first instance to wake becomes a shared player tooltip,
 * which DisplayTooltip reuses in front of the headset, and PutTooltip clones it at a fixed point.
 * Update hides each tooltip after its timeout and turns it to face away from the head.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour
{
    public GameObject tooltipPrefab;
    public Text tooltipText;

    [Range(0, 1)]
    public float heightPercentage = 0.5f;
    [Range(0, 5)]
    public float distanceFromPlayer = 1.5f;

    public RectTransform layoutRoot;

    bool isDisplayed;
    float timeoutTime;

    bool moveWithPlayer = true;
    Vector3 posVelocity;

    static Tooltip playerTooltip;

    void Awake ()
    {
        if(playerTooltip == null)
            playerTooltip = this;
    }

    void Start ()
    {
        // A tooltip not shown through either static method before Start counts as displayed and
        // stays where it was placed.
        if(!isDisplayed)
        {
            isDisplayed = true;
            moveWithPlayer = false;
        }
    }

    void Update ()
    {
        // A timeoutTime of 0 means the tooltip never expires.
        if(timeoutTime != 0 && Time.time > timeoutTime)
        {
            HideTooltip();
            return;
        }

        if(moveWithPlayer)
        {
            // The target is the feet plus a share of the head height along the rig's up axis (head
            // 1.8, share 0.5, gives 0.9) plus the flattened forward. Since that forward is not
            // renormalized, the offset gets shorter as the head tilts.
            Vector3 targetHeight = CPlayer.Hmd.OriginTransform.up * CPlayer.Hmd.HeadTransform.localPosition.y * heightPercentage;
            Vector3 targetOffset = CPlayer.Hmd.HeadTransform.forward * distanceFromPlayer;
            targetOffset.y = 0;

            transform.position = Vector3.SmoothDamp(transform.position, CPlayer.Hmd.FeetPosition + targetHeight + targetOffset, ref posVelocity, 0.3f);
        }
        // LookRotation of the vector from head to tooltip points the object's forward away from
        // the viewer.
        transform.rotation = Quaternion.LookRotation(transform.position - CPlayer.Hmd.HeadPosition);
    }

    public void HideTooltip ()
    {
        isDisplayed = false;
        gameObject.SetActive(false);
    }

    public static Tooltip DisplayTooltip (string message, float timeout = 5)
    {
        playerTooltip.timeoutTime = Time.time + timeout;
        playerTooltip.tooltipText.text = message;
        playerTooltip.gameObject.SetActive(true);
        playerTooltip.transform.position = CPlayer.Hmd.FeetPosition;
        playerTooltip.isDisplayed = true;
        playerTooltip.moveWithPlayer = true;
        LayoutRebuilder.ForceRebuildLayoutImmediate(playerTooltip.layoutRoot);
        return playerTooltip;
    }

    public static Tooltip PutTooltip (string message, Vector3 position, float timeout = 0)
    {
        // The clone copies the shared tooltip; its Awake leaves playerTooltip unchanged because
        // that is already set.
        var tt = Instantiate(playerTooltip).GetComponent<Tooltip>();
        tt.timeoutTime = timeout == 0 ? 0 : Time.time + timeout;
        tt.tooltipText.text = message;
        tt.gameObject.SetActive(true);
        tt.transform.position = position;
        tt.isDisplayed = true;
        tt.moveWithPlayer = false;
        return tt;
    }
}
