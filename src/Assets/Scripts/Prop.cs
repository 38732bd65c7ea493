/*
 * A placed item that keeps its template and disability setting, turns physics on or off through a
 * Rigidbody it adds on first need, and turns itself into a PropSave.
 */
using UnityEngine;

public class Prop : MonoBehaviour
{
    public PropTemplate propTemplate;
    public Disability disability;

    // The prop's PropArea children
    public PropArea[] propAreas => GetComponentsInChildren<PropArea>();

    public void MakeDynamic()
    {
        GetRigidbody().isKinematic = false;
    }

    public void MakeStatic()
    {
        GetRigidbody().isKinematic = true;
    }

    Rigidbody GetRigidbody()
    {
        var rb = GetComponent<Rigidbody>();
        if (rb == null)
            rb = gameObject.AddComponent<Rigidbody>();
        return rb;
    }

    public PropSave GetPropSave()
    {
        var save = new PropSave();
        save.templateIdentifier = propTemplate.uniqueIdentifier;
        save.position = transform.position;
        save.rotation = transform.rotation;
        // Local scale, saved beside the world position and rotation.
        save.scale = transform.localScale;
        save.disability = disability;
        return save;
    }
}
