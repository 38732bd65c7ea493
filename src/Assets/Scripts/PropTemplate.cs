/*
 * Asset describing one placeable prop: its prefab, the identifier that saves refer to, the types
 * used for lookups, and sizes used when rendering its icon.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PropTemplate", menuName = "PropTemplate")]
public class PropTemplate : ScriptableObject
{
    [UniqueIdentifier]
    public string uniqueIdentifier;
    public string propName;
    public GameObject prefab;
    public float distanceFromFloor;
    public PropType propType;
    public SpecialPropType specialPropType;
    public Vector3 dimensions = Vector3.one;
    public float distanceFromCamera = 3.0f;
    public float pathSize = 1.0f;
}
