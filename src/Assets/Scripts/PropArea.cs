using UnityEngine;

// Room that must stay clear around a prop
public class PropArea : MonoBehaviour
{
    /// <summary>
    /// Size of the clear box set by this object's transform; the tests expect the grid to mark it
    /// occupied.
    /// </summary>
    public Vector3 size;
}
