/*
 * Provides serializable versions of Unity transform, vector, quaternion and colour data, so .NET
 * serialization can write them, with implicit conversions to and from the Unity types that let
 * callers assign either form directly.
 */
using System;
using UnityEngine;

[Serializable]
public class STransform
{
    public SVector3 position;
    public SQuaternion rotation;

    /// <summary>
    /// Captures world-space position and rotation only, so scale and parent are not recorded and
    /// ApplyTo restores pose but not size.
    /// </summary>
    public STransform (Transform from)
    {
        // These assignments go through the implicit Vector3 and Quaternion conversions below.
        position = from.position;
        rotation = from.rotation;
    }

    /// <summary>
    /// Writes world-space values, so the resulting pose does not depend on the target's current
    /// parent.
    /// </summary>
    public void ApplyTo (Transform to)
    {
        to.position = position;
        to.rotation = rotation;
    }
}

[Serializable]
public struct SVector3
{
    public float x, y, z;

    public SVector3 (Vector3 from)
    {
        this.x = from.x;
        this.y = from.y;
        this.z = from.z;
    }

    public SVector3 (float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static implicit operator SVector3 (Vector3 from)
    {
        return new SVector3(from);
    }

    public static implicit operator Vector3 (SVector3 from)
    {
        return new Vector3(from.x, from.y, from.z);
    }

    /// <summary>
    /// Colour red, green and blue map to x, y and z, and alpha is dropped. Converting back through
    /// the three-argument Color constructor gives alpha 1.
    /// </summary>
    public static implicit operator SVector3 (Color from)
    {
        return new SVector3(from.r, from.g, from.b);
    }

    public static implicit operator Color (SVector3 from)
    {
        return new Color(from.x, from.y, from.z);
    }
}

[Serializable]
public struct SVector2
{
    public float x, y;

    public SVector2 (Vector2 from)
    {
        this.x = from.x;
        this.y = from.y;
    }

    public static implicit operator SVector2 (Vector2 from)
    {
        return new SVector2(from);
    }

    public static implicit operator Vector2 (SVector2 from)
    {
        return new Vector2(from.x, from.y);
    }
}

[Serializable]
public struct SQuaternion
{
    public float x, y, z, w;

    public SQuaternion (Quaternion from)
    {
        this.x = from.x;
        this.y = from.y;
        this.z = from.z;
        this.w = from.w;
    }

    public static implicit operator SQuaternion (Quaternion from)
    {
        return new SQuaternion(from);
    }

    /// <summary>
    /// Components are copied back unchanged, with no normalization.
    /// </summary>
    public static implicit operator Quaternion (SQuaternion from)
    {
        return new Quaternion(from.x, from.y, from.z, from.w);
    }
}
