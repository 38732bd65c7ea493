/*
 * Lets the user draw a wall with two presses of the primary button. The first press fixes a start
 * point, and the second fixes the end point and finishes the wall. UpdateTool runs each frame on
 * the targetPoint that the manager sets. In step 1 it stretches a thin, tall cube from the start
 * point toward the pointer, and on confirm it adds two hidden end children tagged for this tool
 * before asking the manager to hide the tool. SetPoint lets a caller supply the start point and
 * skip the first press.
 */
using UnityEngine;

public class CreatingWallsHandTool : HandTool
{
    /// <summary>
    /// 0 waits for the start point and 1 waits for the end point.
    /// </summary>
    int currentStep = 0;
    Vector3 firstPoint;
    /// <summary>
    /// Carries the SmoothDamp velocity between frames for the scale easing at the end of
    /// UpdateTool.
    /// </summary>
    Vector3 positionDampVelocity;

    public override void ShowTool()
    {
        // A new cube always replaces whatever object the manager passed in.
        Destroy(targetObject);

        targetObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
        targetObject.GetComponent<Renderer>().sharedMaterial = Materials.Walls;
        targetObject.transform.name = "Wall";
        // The VR manager uses this as the raycast length, so walls can be drawn up to 6 units
        // away.
        targetPointMaxDistance = 6.0f;
    }

    public void SetPoint(Vector3 point)
    {
        firstPoint = point;
        currentStep = 1;
    }

    public override void HideTool(bool cancel)
    {
        // A normal finish hides with cancel false, so a confirmed wall stays; only a cancel
        // removes the unfinished cube.
        if (cancel && targetObject != null)
        {
            Destroy(targetObject);
        }
    }

    public override void UpdateTool()
    {
        Vector3 forward = Vector3.forward;
        Vector3 scale = new Vector3(0.1f, 2.5f, 0.1f);
        // Half the height keeps a centre-pivot cube standing on y = 0.
        targetPoint.y = scale.y / 2.0f;

        targetPoint = Utils.SnapVectorToGrid(targetPoint, 0.1f);

        switch (currentStep)
        {
            // Oczekuje na nacisniecie tworzenia punktu poczatkowego
            case 0:
                {
                    if (targetInput.PrimaryButtonDown())
                    {
                        firstPoint = targetPoint;
                        LaserPointer.instance.SetColor(LaserPointer.LaserPointerColor.Highlighted);
                        currentStep++;
                    }
                }
                break;

            // Oczekuje na nacisniecie zatwierdzenia utworzenia punktu koncowego
            case 1:
                {
                    // Oblicz kat i dlugosc na podstawie odleglosci miedzy punktami
                    Vector3 delta = targetPoint - firstPoint;
                    Vector3 forwardDir = Utils.SnapVectorToGrid(delta.normalized, 0.5f).normalized;
                    float dist = delta.magnitude;

                    // With a zero delta the default forward and 0.1 depth stay, so a zero
                    // direction never becomes the wall's facing.
                    if (dist > 0.0f)
                    {
                        scale.z = Mathf.Max(dist, 0.01f);
                        // The centre sits halfway along the snapped direction, not at the pointer;
                        // with dist 3 it lands 1.5 from firstPoint and scale.z is 3.
                        targetPoint = firstPoint + forwardDir * dist * 0.5f;
                        forward = forwardDir;
                    }

                    if (targetInput.PrimaryButtonDown())
                    {
                        // Dividing by the parent scale gives each end child a world size of about
                        // 0.1 by full height by 0.1, grown by 0.5%; for a 3-long wall its local z
                        // is 0.1 / 3 * 1.005 ≈ 0.0335.
                        Vector3 colliderScale = new Vector3(0.1f / scale.x, 1.0f, 0.1f / scale.z) * 1.005f;

                        // Local z of -0.5 and 0.5 places the children at the two ends of the unit
                        // cube, which are the start and end points once the cube is scaled.
                        CreateCollider("Collider One", new Vector3(0.0f, 0.0f, -0.5f), colliderScale);
                        CreateCollider("Collider Two", new Vector3(0.0f, 0.0f, 0.5f), colliderScale);
                        targetObject.transform.position = targetPoint;
                        targetObject.transform.localScale = scale;
                        // The return skips the easing below, so the final scale is exact rather
                        // than eased.
                        manager.HideTool();
                        return;
                    }
                }
                break;
        }

        targetObject.transform.position = targetPoint;
        // Only the scale is eased, over about 0.1 s; position and facing follow at once.
        targetObject.transform.localScale = Vector3.SmoothDamp(targetObject.transform.localScale, scale, ref positionDampVelocity, 0.1f);
        targetObject.transform.forward = forward;
    }

    Transform CreateCollider(string name, Vector3 localPosition, Vector3 localScale)
    {
        GameObject child = GameObject.CreatePrimitive(PrimitiveType.Cube);
        child.transform.parent = targetObject.transform;
        child.transform.localRotation = Quaternion.identity;
        child.transform.localPosition = localPosition;
        child.transform.localScale = localScale;

        Renderer rend = child.GetComponent<Renderer>();
        rend.sharedMaterial = Materials.Walls;

        // Outline
        Material standardTrans = new Material(Shader.Find("Standard"));
        Utils.SetStandardMaterialMode(standardTrans, Utils.BlendMode.Fade);
        Outline outline = Outline.AddOutline(child, standardTrans);
        outline.SetColor(new Color(1.0f, 1.0f, 1.0f, 0.5f));
        outline.Hide();

        // Hide renderer for child, default hidden
        rend.enabled = false;

        PropDeprecated prop = child.AddComponent<PropDeprecated>();
        prop.targetTool = HandToolType.CreatingWalls;

        return child.transform;
    }
}
