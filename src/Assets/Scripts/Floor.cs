using UnityEngine;

public class Floor : MonoBehaviour
{
    // A 10cm box of the room's width and depth, its top at the floor level
    public static Floor CreateFloor(Vector3 center, Vector3 dimensions)
    {
        var floor = GameObject.CreatePrimitive(PrimitiveType.Cube);
        floor.name = "Floor";
        floor.transform.position = center + Vector3.down * 0.05f;
        floor.transform.localScale = new Vector3(dimensions.x, 0.1f, dimensions.z);
        floor.GetComponent<Renderer>().sharedMaterial = Materials.Floors;
        return floor.AddComponent<Floor>();
    }
}
