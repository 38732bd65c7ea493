/*
 * Drives the current hand tool from the mouse on desktop. SetTool builds the tool through the base
 * manager, fills in its input, target object, manager and template, then calls ShowTool. Each
 * later frame casts the mouse ray, hands the tool a surface point and calls UpdateTool.
 */
using UnityEngine;

public class HandToolManagerDesktop : HandToolManager
{
    public Camera desktopCamera;
    public static HandToolManagerDesktop instance;

    /// <summary>
    /// Counts the frames still to skip. SetTool sets it to 2, so UpdateTool first runs on the third
    /// Update.
    /// </summary>
    private int justCreated = 0;

    private void Awake()
    {
        instance = this;
    }

    void Update()
    {
        // Pomija update przez klatki po utworzeniu narzędzia
        if (justCreated > 0)
        {
            justCreated--;
            return;
        }

        if (currentHandTool != null)
        {
            // Raycast do określenia punktu uderzenia na powierzchnię pod myszką
            float maxDist = 200.0f;
            Ray ray = desktopCamera.ScreenPointToRay(Input.mousePosition);

            Collider hitCollider = null;
            // RaycastAll returns hits in no set order, so the loop keeps the nearest accepted hit
            // by shrinking maxDist. A dot product above 0.5 accepts normals within 60 degrees of
            // up, and hits on the target object's own hierarchy are ignored.
            RaycastHit[] hits = Physics.RaycastAll(ray, maxDist);
            foreach (var hit in hits)
            {
                if (Vector3.Dot(hit.normal, Vector3.up) > 0.5f
                    && hit.distance < maxDist
                    && (currentHandTool.targetObject == null || !hit.collider.transform.IsChildOf(currentHandTool.targetObject.transform)))
                {
                    maxDist = hit.distance;
                    hitCollider = hit.collider;
                }
            }

            // With no accepted hit, the point lies 200 units along the ray and hitCollider keeps
            // its previous value.
            currentHandTool.targetPoint = ray.GetPoint(maxDist);

            if (hitCollider)
                currentHandTool.hitCollider = hitCollider;

            currentHandTool.UpdateTool();
        }
    }

    // Ustawia narzędzie dla trybu desktopowego
    public HandTool SetTool(HandToolType handToolType, GameObject targetObject = null, MenuItemTemplate menuItem = null)
    {
        currentHandTool = base.SetTool(handToolType, targetObject);
        LaserPointer.instance.Show();

        // Ignoruj update przez kilka klatek, żeby nie kliknąć natychmiast efektu ToolSelection
        justCreated = 2;

        // These fields are set before ShowTool so the tool can already read them there.
        currentHandTool.targetInput = CPlayer.DesktopInput;
        currentHandTool.targetObject = targetObject;
        currentHandTool.manager = this;
        currentHandTool.menuItemTemplate = menuItem;
        currentHandTool.ShowTool();

        return currentHandTool;
    }
}
