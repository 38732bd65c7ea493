/*
 * Carries a held object along the pointer, turns it with horizontal touchpad drags, and drops it
 * on a primary press. Each frame, position snaps to a 0.05 grid except height, while facing and
 * scale ease with SmoothDamp. On press these are set exactly, a PropDeprecated is added if
 * missing, the object is parented to the last surface hit, and the manager hides the tool. A
 * cancel destroys the object.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlacingObjectsHandTool : HandTool
{
    public override void ShowTool()
    {
        // Facing starts as the object's current forward, flattened onto the horizontal plane.
        targetRotation = Vector3.ProjectOnPlane(targetObject.transform.forward, Vector3.up);
        // Stores the starting touchpad x so the first drag measures from where the finger already
        // is.
        lastTouchpadPos = targetInput.PrimaryAxis().x;
        targetPointMaxDistance = 3.0f;

        // Skalowanie bazowe
        if (targetObject.transform.parent == null)
        {
            targetScale = Vector3.one;
        }
        else
        {
            // With an unrotated parent scaled by 2 this gives 0.5, which cancels the parent scale
            // so the object keeps its unit world size.
            targetScale = targetObject.transform.parent.InverseTransformVector(Vector3.one);
        }
    }

    public override void HideTool(bool cancel)
    {
        if (cancel && targetObject != null)
        {
            // Usuwanie fizycznego obiektu
            Destroy(targetObject);
        }
    }

    /// <summary>
    /// These velocities persist across frames because SmoothDamp needs them.
    /// </summary>
    Vector3 positionDampVelocity;
    Vector3 rotationDampVelocity;
    Vector3 scaleDampVelocity;

    Vector3 targetRotation;
    Vector3 targetScale;

    float lastTouchpadPos;

    public override void UpdateTool()
    {
        // Obracanie obiektu
        if (targetInput.PrimaryAxisActive())
        {
            float pos = targetInput.PrimaryAxis().x;
            // A touch-start frame only records the position and a release frame does nothing; in
            // between, dragging from 0.5 to -0.5 turns the object (0.5 - (-0.5)) * 120 = 120
            // degrees around up.
            if (targetInput.PrimaryAxisDown())
            {
                lastTouchpadPos = pos;
            }
            else if (!targetInput.PrimaryAxisUp())
            {
                targetRotation = Quaternion.AngleAxis((lastTouchpadPos - pos) * 120.0f, Vector3.up) * targetRotation;
                lastTouchpadPos = pos;
            }
        }
        

        Vector3 targetPositionSnapped = Utils.SnapVectorToGrid(targetPoint, 0.05f);
        // Height stays unsnapped so the object rests exactly at the hit height.
        targetPositionSnapped.y = targetPoint.y;
        // Jeżeli naciśnięty jest przycisk wybierania
        if (targetInput.PrimaryButtonDown())
        {
            // Umieść obiekt
            targetObject.transform.position = targetPositionSnapped;
            targetObject.transform.rotation = Quaternion.LookRotation(Utils.SnapVectorToGrid(targetRotation, 0.5f), Vector3.up);
            targetObject.transform.localScale = targetScale;
            if (!targetObject.GetComponent<PropDeprecated>())
            {
                PropDeprecated prop = targetObject.AddComponent<PropDeprecated>();
                prop.targetTool = HandToolType.PlacingObjects;
                prop.template = menuItemTemplate;
                // Parts are collected from the children once, at placement.
                prop.parts = new List<PropPart>(prop.GetComponentsInChildren<PropPart>());
            }
            targetObject.transform.parent = hitCollider.transform;
            manager.HideTool();
        }
        else
        {
            // Symulowana interpolacja predkosci pozycji i rotacji
            Vector3 targetRot = Vector3.SmoothDamp(targetObject.transform.forward, Utils.SnapVectorToGrid(targetRotation, 0.5f), ref rotationDampVelocity, 0.1f);
            targetObject.transform.position = Vector3.SmoothDamp(targetObject.transform.position, targetPositionSnapped, ref positionDampVelocity, 0.1f);
            targetObject.transform.rotation = Quaternion.LookRotation(targetRot, Vector3.up);
            // Scale eases more slowly (0.2 s) than position and facing (0.1 s).
            targetObject.transform.localScale = Vector3.SmoothDamp(targetObject.transform.localScale, targetScale, ref scaleDampVelocity, 0.2f);
        }
    }
}
