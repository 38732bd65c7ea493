/*
 * Makes a Switch drive a target transform. ToggleTarget shows or hides the target on each
 * state-change event. MoveTarget and RotateTarget instead read the switch every frame and ease the
 * target along a pending delta.
 */
using UnityEngine;

public class SwitchActions : MonoBehaviour
{
    public enum SwitchAction
    {
        ToggleTarget = 0,
        MoveTarget = 1,
        RotateTarget = 2,
    }

    public Switch sw;
    public Transform target;
    public SwitchAction action;

    [Space]
    public Vector3 moveVector;
    public bool useMoveLimits = true;
    public Vector3 maxMoveLimit;
    public Vector3 minMoveLimit;

    [Space]
    public Vector3 rotateVector;

    /// <summary>
    /// Holds the offset not yet applied. It grows while the switch is on, and each frame a share of
    /// dt×8 of it is applied and removed, so motion eases out after release.
    /// </summary>
    private Vector3 targetDelta;

    private void Awake()
    {
        sw.onStateChange += SwitchStateChanged;
    }

    private void Update()
    {
        if (action == SwitchAction.MoveTarget)
        {
            // Przesuwanie celu, gdy przełącznik jest włączony
            if (sw.state)
            {
                targetDelta += moveVector * Time.deltaTime;
            }

            // While the switch stays on, the delta settles at vector/8 and each step equals
            // vector×dt, which is moveVector units (or rotateVector degrees) per second. At 60 fps
            // each frame applies about 13% of what remains.
            Vector3 step = targetDelta * Time.deltaTime * 8.0f;
            targetDelta -= step;

            // Ograniczenie ruchu do zadanych granic
            if (useMoveLimits)
            {
                // Position is checked before the step is applied, so the target can pass a bound
                // by one step and the next step is cut by the overshoot. For example, max y 1,
                // pos.y 1.2 and step.y 0.05 give step.y -0.15 and pos.y 1.05.
                Vector3 pos = target.localPosition;
                if (pos.y > maxMoveLimit.y)
                    step.y -= pos.y - maxMoveLimit.y;
                if (pos.x > maxMoveLimit.x)
                    step.x -= pos.x - maxMoveLimit.x;
                if (pos.z > maxMoveLimit.z)
                    step.z -= pos.z - maxMoveLimit.z;
                if (pos.x < minMoveLimit.x)
                    step.x -= pos.x - minMoveLimit.x;
                if (pos.y < minMoveLimit.y)
                    step.y -= pos.y - minMoveLimit.y;
                if (pos.z < minMoveLimit.z)
                    step.z -= pos.z - minMoveLimit.z;
            }

            // Steps of 0.001 or less are skipped, which ends the ease-out. Rotation has no limits.
            if (step.magnitude > 0.001f)
            {
                target.localPosition += step;
            }
        }
        else if (action == SwitchAction.RotateTarget)
        {
            // Obracanie celu, gdy przełącznik jest włączony
            if (sw.state)
            {
                targetDelta += rotateVector * Time.deltaTime;
            }

            Vector3 step = targetDelta * Time.deltaTime * 8.0f;
            targetDelta -= step;

            if (step.magnitude > 0.001f)
            {
                target.Rotate(step, Space.Self);
            }
        }
    }

    public void SwitchStateChanged(bool state)
    {
        if (action == SwitchAction.ToggleTarget)
        {
            target.gameObject.SetActive(state);
        }
    }
}
