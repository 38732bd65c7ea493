/*
 * Turns a scene object into a designer prop. In designing mode, pressing the primary button while
 * hovering it hands the prop to a VR hand tool, and Interact does the same through the desktop
 * tool manager. PlacingObjects props also follow game-mode changes: while interacting, the prop
 * and its physical parts become free, pickable rigid bodies, and in other modes their kinematic
 * state and parents are restored. Start prepares the components that OnModeChanged uses, and the
 * hover outline is rebuilt after parts are detached or re-attached.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(CHoverable))]
public class PropDeprecated : MonoBehaviour
{
    public List<PropPart> parts = new List<PropPart>();
    public HandToolType targetTool;
    public Transform originalParent;

    public MenuItemTemplate template;

    CHoverable hoverable;

    CPickable pickable;
    Rigidbody rb;

    void Start ()
    {
        hoverable = GetComponent<CHoverable>();

        // Only PlacingObjects props get a Rigidbody, a CPickable and the mode-change subscription;
        // for other tools rb and pickable stay null.
        if(targetTool == HandToolType.PlacingObjects)
        {
            pickable = GetComponent<CPickable>();
            if(pickable == null)
            {
                pickable = gameObject.AddComponent<CPickable>();
            }
            pickable.enabled = false;

            rb = GetComponent<Rigidbody>();
            if(rb == null)
            {
                rb = gameObject.AddComponent<Rigidbody>();
            }
            rb.isKinematic = true;

            GameStateManager.instance.onModeChanged += OnModeChanged;
        }

        // Saved here so OnModeChanged can restore the parent after the prop is detached for
        // interaction.
        originalParent = transform.parent;
        GameStateManager.instance.RegisterProp(this);
    }

    void OnDestroy ()
    {
        // The manager may already be gone when this object is destroyed, in which case
        // unsubscribing is skipped.
        if(GameStateManager.instance != null)
        {
            GameStateManager.instance.onModeChanged -= OnModeChanged;
        }
    }

    public void Update ()
    {
        if(GameStateManager.instance.currentMode == GameMode.Designing)
        {
            if(hoverable.hoveredBy != null && hoverable.hoveredBy.input.PrimaryButtonDown())
            {
                Debug.Log("Button presssed");
                switch(targetTool)
                {
                    case HandToolType.PlacingObjects:
                        Debug.Log("Placing objects");
                        hoverable.outline.SetColor(Color.white);
                        HandToolManagerVR.instance.SetTool(HandToolType.PlacingObjects, hoverable.hoveredBy, gameObject, template);
                        break;
                    case HandToolType.CreatingWalls:
                        // The wall tool gets the parent object, and the point passed is the prop's
                        // position mirrored through the parent: a parent at (2,0,0) and a prop at
                        // (2.5,0,0) give relativePos (0.5,0,0) and point (1.5,0,0).
                        CreatingWallsHandTool tool = HandToolManagerVR.instance.SetTool(HandToolType.CreatingWalls, hoverable.hoveredBy, transform.parent.gameObject, template) as CreatingWallsHandTool;
                        Vector3 relativePos = transform.position - transform.parent.position;
                        tool.SetPoint(transform.parent.position - relativePos);
                        tool.targetPointMaxDistance = 0.0f;
                        break;
                }
            }
        }
    }

    public void OnModeChanged (GameMode mode)
    {
        // Interaction detaches the prop to the scene root and makes it a non-kinematic body with
        // CPickable enabled.
        if(mode == GameMode.Interacting)
        {
            hoverable.outline.SetColor(new Color(0.07f, 0.55f, 0.92f));
            hoverable.requireFocus = false;
            rb.isKinematic = false;
            pickable.enabled = true;
            transform.parent = null;

            foreach(PropPart part in parts)
            {
                if(part.makePhysical)
                {
                    // GetComponentInChildren may find a Rigidbody on a child of the part; that one
                    // is switched, and none is added to the part.
                    var partRb = part.GetComponentInChildren<Rigidbody>();
                    if(partRb == null)
                    {
                        partRb = part.gameObject.AddComponent<Rigidbody>();
                    }
                    partRb.isKinematic = false;
                    part.transform.parent = null;

                    if(part.GetComponent<CHoverable>() == null)
                    {
                        part.gameObject.AddComponent<CHoverable>();
                    }
                    part.GetComponent<CHoverable>().requireFocus = false;

                    if(part.GetComponent<CPickable>() == null)
                    {
                        part.gameObject.AddComponent<CPickable>();
                    }

                    Outline outline = Outline.GetOutline(part.gameObject);
                    outline.SetColor(new Color(0.09f, 0.6f, 1.0f));
                }
            }
            // Detached parts are no longer children of the prop, so the outline renderers are
            // rebuilt to match the new hierarchy.
            hoverable.outline.CheckOutline();
        }
        else
        {
            // Any other mode restores the design state: white outline, kinematic, not pickable,
            // and under the parent saved in Start.
            hoverable.outline.SetColor(Color.white);
            hoverable.requireFocus = true;
            rb.isKinematic = true;
            pickable.enabled = false;
            transform.parent = originalParent;

            foreach(PropPart part in parts)
            {
                if(part.makePhysical)
                {
                    var partRb = part.GetComponentInChildren<Rigidbody>();
                    if(partRb == null)
                    {
                        partRb = part.gameObject.AddComponent<Rigidbody>();
                    }
                    partRb.isKinematic = true;
                    part.transform.parent = part.originalParent;

                    Outline outline = Outline.GetOutline(part.gameObject);
                    // Parts keep their Outline component and renderers, which are only hidden.
                    outline.Hide();
                }
            }
            // Re-parented parts are children again, so the rebuild gives them renderers under the
            // prop's outline.
            hoverable.outline.CheckOutline();
        }
    }

    public void Interact ()
    {
        // Desktop counterpart of Update, with no hand and no template; the wall case passes the
        // same mirrored point.
        switch(targetTool)
        {
            case HandToolType.PlacingObjects:
                HandToolManagerDesktop.instance.SetTool(HandToolType.PlacingObjects, this.gameObject, null);
                break;
            case HandToolType.CreatingWalls:
                CreatingWallsHandTool tool = HandToolManagerDesktop.instance.SetTool(HandToolType.CreatingWalls, transform.parent.gameObject, null) as CreatingWallsHandTool;
                Vector3 relativePos = transform.position - transform.parent.position;
                tool.SetPoint(transform.parent.position - relativePos);
                tool.targetPointMaxDistance = 0.0f;
                break;
        }
    }
}
