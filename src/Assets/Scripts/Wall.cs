/*
 * Builds a wall as an empty object holding a cube between two floor points and, when asked, two
 * hidden end columns whose colliders it keeps, then adds the wall to Room.instance.walls. The
 * WallSave written at creation is what GetWallSave returns, so moving or rescaling the wall
 * afterwards doesn't change its save; CreateWall(WallSave) rebuilds a wall from one.
 */
using System;
using UnityEngine;

[Serializable]
public class WallSave
{
    public SVector3 start;
    public SVector3 end;
    public float height;
    public bool withColliders;
}

public class Wall : MonoBehaviour
{
    public Collider startCollider;
    public Collider endCollider;
    WallSave save;

    // An empty "Wall" object with the wall cube as its child
    public static Wall CreateWall(Vector3 start, Vector3 end, float height, bool withColliders)
    {
        var wall = new GameObject("Wall").AddComponent<Wall>();
        wall.save = new WallSave { start = start, end = end, height = height, withColliders = withColliders };
        // World position is kept, so the cube stays where Utils.CreateCube put it.
        Utils.CreateCube(start, end, height).transform.SetParent(wall.transform, true);
        if (withColliders)
        {
            wall.startCollider = wall.CreateEndCollider(start, height);
            wall.endCollider = wall.CreateEndCollider(end, height);
        }
        Room.instance.walls.Add(wall);
        return wall;
    }

    public static Wall CreateWall(WallSave save)
    {
        return CreateWall(save.start, save.end, save.height, save.withColliders);
    }

    public WallSave GetWallSave()
    {
        return save;
    }

    // Hidden column at one end of the wall
    Collider CreateEndCollider(Vector3 point, float height)
    {
        var end = GameObject.CreatePrimitive(PrimitiveType.Cube);
        end.name = "Wall End";
        // Centred at half height, so a 2.5 m wall gets a column running from the point up to 2.5 m
        // above it.
        end.transform.position = point + Vector3.up * height * 0.5f;
        end.transform.localScale = new Vector3(0.1f, height, 0.1f);
        end.GetComponent<Renderer>().enabled = false;
        end.transform.SetParent(transform, true);
        return end.GetComponent<Collider>();
    }
}
