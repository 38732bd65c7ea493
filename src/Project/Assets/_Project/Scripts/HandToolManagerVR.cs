/*
 * Runs the active hand tool from one VR hand. SetTool builds the tool through the base class,
 * wires in the hand input, target object, menu item and this manager, then calls ShowTool. Each
 * Update casts a ray from the hand, tilted 25 degrees, and feeds the nearest floor-like hit to the
 * tool as targetPoint and hitCollider. It then moves the laser, runs UpdateTool, and cancels the
 * tool on a menu press.
 */
using UnityEngine;

public class HandToolManagerVR : HandToolManager
{
    /// <summary>
    /// Set in Awake, so the last instance to awake is the one stored here.
    /// </summary>
    public static HandToolManagerVR instance;

    private CHand currentHand;
    private int justCreated = 0;

    private void Awake()
    {
        instance = this;
    }

    void Update()
    {
        // Pomija kilka update'ów po utworzeniu narzędzia
        if (justCreated > 0)
        {
            // UpdateTool does not run during the first two frames after SetTool.
            justCreated--;
            return;
        }

        if (currentHandTool != null)
        {
            if (currentHandTool.targetObject != null)
            {
                // Wykonuj raycast od dłoni w dół (nieco pochylony), by określić punkt uderzenia
                Vector3 forward = Quaternion.AngleAxis(25.0f, currentHand.transform.right) * currentHand.transform.forward;
                float maxDist = currentHandTool.targetPointMaxDistance;
                Ray ray = new Ray(currentHand.transform.position, forward);

                Collider hitCollider = null;
                RaycastHit[] hits = Physics.RaycastAll(ray, maxDist);
                foreach (var hit in hits)
                {
                    // A dot above 0.5 accepts surfaces within 60 degrees of level; shrinking
                    // maxDist keeps the nearest hit because RaycastAll is unsorted, and IsChildOf
                    // also excludes the held object itself.
                    if (Vector3.Dot(hit.normal, Vector3.up) > 0.5f
                        && hit.distance < maxDist
                        && !hit.collider.transform.IsChildOf(currentHandTool.targetObject.transform))
                    {
                        maxDist = hit.distance;
                        hitCollider = hit.collider;
                    }
                }

                // When nothing qualifies, the tool keeps its previous hitCollider.
                if (hitCollider != null)
                    currentHandTool.hitCollider = hitCollider;

                // With no qualifying hit, the point sits at the full reach of the ray.
                currentHandTool.targetPoint = currentHand.transform.position + forward * maxDist;

                LaserPointer.instance.SetFromRay(ray, maxDist);
            }
            else
            {
                // Jeśli nie ma obiektu (np. w trybie interakcji) - schowaj laser
                LaserPointer.instance.Hide();
            }

            currentHandTool.UpdateTool();

            if (currentHand.input.MenuButtonDown())
            {
                HideTool(true);
            }
        }
    }

    public HandTool SetTool(HandToolType handToolType, CHand targetHand, GameObject targetObject = null, MenuItemTemplate menuItem = null)
    {
        // The base call hides and destroys any previous tool and takes focus.
        currentHandTool = base.SetTool(handToolType, targetObject);

        LaserPointer.instance.Show();

        justCreated = 2;

        currentHand = targetHand;
        currentHandTool.targetInput = targetHand.input;
        currentHandTool.targetObject = targetObject;
        currentHandTool.manager = this;
        currentHandTool.menuItemTemplate = menuItem;
        // ShowTool comes last because the tools read targetInput and targetObject inside it.
        currentHandTool.ShowTool();

        return currentHandTool;
    }
}
