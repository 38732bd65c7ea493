/*
 * Remembers the part's parent at start, next to an identifier and physical flag.
 */
using UnityEngine;

public class PropPart : MonoBehaviour
{
    [UniqueIdentifier]
    public string uniqueIdentifier;
    public bool makePhysical;
    public Transform originalParent;

    private void Start ()
    {
        originalParent = transform.parent;
    }
}
