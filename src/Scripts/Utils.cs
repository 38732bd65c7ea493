/*
 * Static helpers for vector and angle math, grid and axis snapping, Bresenham line points,
 * persistent paths and binary save files, removing children, and building walls from scaled cubes.
 * SetCubeByPoints is the geometry step that both CreateCube and CutHoleInCube rely on, and
 * CutHoleInCube splits one wall cube into pieces around an opening.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public static class Utils
{
    public enum BlendMode
    {
        Opaque,
        Cutout,
        Fade,
        Transparent
    }

    /// <summary>
    /// Vector3.Angle returns 0 to 180; when to is more than 90 degrees from right, the result
    /// becomes 360 minus it. With from forward and right +x, to +x gives 90 and to -x gives 270.
    /// </summary>
    public static float Angle360 (Vector3 from, Vector3 to, Vector3 right)
    {
        var angle = Vector3.Angle(from, to);
        return Vector3.Angle(right, to) > 90 ? 360-angle : angle ;
    }

    public static Vector3 SnapVectorToGrid (Vector3 target, float gridStep)
    {
        Vector3 snappedVector;
        // Rounds each axis to a multiple of gridStep, which must be nonzero: 0.37 with step 0.25
        // gives 1.48, which rounds to 1, so 0.25. Mathf.Round sends exact halves to the even
        // number.
        snappedVector.x = Mathf.Round(target.x / gridStep) * gridStep;
        snappedVector.y = Mathf.Round(target.y / gridStep) * gridStep;
        snappedVector.z = Mathf.Round(target.z / gridStep) * gridStep;
        return snappedVector;
    }

    public static Vector3 SnapVectorToCardinalAngle (Vector3 target)
    {
        float absX = Mathf.Abs(target.x);
        float absY = Mathf.Abs(target.y);
        float absZ = Mathf.Abs(target.z);

        // Keeps only the strictly largest component, and ties fall to z: (2, 0, 2) gives (0, 0, 2)
        // and (1, 1, 0) gives (0, 0, 0).
        if(absX > absY && absX > absZ) return new Vector3(target.x, 0, 0);
        if(absY > absX && absY > absZ) return new Vector3(0, target.y, 0);
        else return new Vector3(0, 0, target.z);
    }

    public static IEnumerable<Vector2Int> GetPointsOnLine(Vector2Int start, Vector2Int end)
    {
        // Steep lines swap x and y so the loop steps along the longer axis, and the swap is undone
        // on output.
        bool steep = Mathf.Abs(end.y - start.y) > Mathf.Abs(end.x - start.x);
        if (steep)
        {
            int tmp = start.x;
            start.x = start.y;
            start.y = tmp;
            tmp = end.x;
            end.x = end.y;
            end.y = tmp;
        }
    
        // Ordering by x means points can come out from end to start; both endpoints are always
        // yielded.
        if (start.x > end.x)
        {
            int tmp = start.x;
            start.x = end.x;
            end.x = tmp;
            tmp = start.y;
            start.y = end.y;
            end.y = tmp;
        }
    
        int dx = end.x - start.x;
        int dy = Mathf.Abs(end.y - start.y);
        // From (0,0) to (3,1): dx is 3, dy is 1 and error starts at 1, which yields (0,0), (1,0),
        // (2,1), (3,1), with y stepping once error drops below 0.
        int error = dx / 2;
        int ystep = (start.y < end.y) ? 1 : -1;
        int y = start.y;
        for (int x = start.x; x <= end.x; ++x)
        {
            yield return new Vector2Int (steep ? y : x, steep ? x : y);
            error -= dy;
        
            if (error < 0)
            {
                y += ystep;
                error += dx;
            }
        }
    }

    public static float Map(float value, float fromStart, float fromEnd, float toStart, float toEnd)
    {
        // InverseLerp clamps to 0..1, so results stay between toStart and toEnd: Map(5, 0, 10,
        // 100, 200) gives 150 and Map(20, 0, 10, 100, 200) gives 200.
        return Mathf.Lerp(toStart, toEnd, Mathf.InverseLerp(fromStart, fromEnd, value));
    }

    public static string GetOrCreatePersistentDirectory(string directory_name, string file_name = "")
    {
        var directory_path = Path.Combine(Application.persistentDataPath, directory_name);
        if (!Directory.Exists(directory_path))
            Directory.CreateDirectory(directory_path);
        // With the default empty file_name, Path.Combine returns the directory path itself; no
        // file is created.
        return Path.Combine(directory_path, file_name);
    }

    /// <summary>
    /// Each axis is damped on its own with 360-degree wrap-around; the caller must keep
    /// currentVelocity between calls.
    /// </summary>
    public static Vector3 SmoothDampAngle(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed = Mathf.Infinity) {
        var result = new Vector3();
        result.x = Mathf.SmoothDampAngle(current.x, target.x, ref currentVelocity.x, smoothTime, maxSpeed);
        result.y = Mathf.SmoothDampAngle(current.y, target.y, ref currentVelocity.y, smoothTime, maxSpeed);
        result.z = Mathf.SmoothDampAngle(current.z, target.z, ref currentVelocity.z, smoothTime, maxSpeed);
        return result;
    }

    public static void Serialize<T>(T obj, string file_path)
        where T : class
    {
        using var fs = new FileStream(file_path, FileMode.Create);
        var formatter = new BinaryFormatter();
        formatter.Serialize(fs, obj);
        fs.Close();
    }

    public static T Deserialize<T>(string file_path)
        where T : class
    {
        using var fs = new FileStream(file_path, FileMode.Open);
        var formatter = new BinaryFormatter();
        // Type names read from the stream are resolved through GameStateManager's SaveFileBinder.
        formatter.Binder = new GameStateManager.SaveFileBinder();
        // The as cast yields null when the stored object is not a T; FileMode.Open throws if the
        // file is missing.
        T obj = formatter.Deserialize(fs) as T;
        fs.Close();
        return obj;
    }

    public static void DestroyAllChildren(Transform transform, bool include_inactive = false)
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            var child = transform.GetChild(i).gameObject;
            // activeSelf reads only the child's own flag, not whether its parents are active.
            if (child.activeSelf || include_inactive)
                GameObject.Destroy(child);
        }
    }

    public static void SetCubeByPoints(GameObject target, Vector3 PointA, Vector3 PointB, float height = 2.5f)
    {
        var scale = new Vector3(0.1f, height, 0.1f); //default 10cm thick and 2.5m tall
        Vector3 posePoint = PointA;
        Vector3 v = PointB - PointA;
        float mag = v.magnitude;
        // When the points coincide, this block is skipped: the cube keeps 0.1 length, sits at
        // PointA without the height lift and keeps its rotation.
        if (mag > 0)
        {
            scale.z = Mathf.Max(mag, 0.01f); //makes sure that it's no less than 1cm (if like, the points are exactly the same)
            // Centred on the midpoint and lifted by half the height so the base rests at the
            // points' y: A (0,0,0) and B (4,0,0) give scale (0.1, 2.5, 4), position (2, 1.25, 0),
            // facing +x.
            posePoint = PointA + (v * 0.5f);
            posePoint.y += scale.y * 0.5f;
            target.transform.forward = v.normalized;
        }
        target.transform.localPosition = posePoint;
        target.transform.localScale = scale;
        target.SetActive(true);
    }

    public static List<GameObject> CutHoleInCube(GameObject cube, Vector3 centerPoint, float width, float height = 0f)
    {
        // Local (0, -0.5, ±0.5) are the bottom ends of the cube along its z length, the axis that
        // SetCubeByPoints stretches.
        var leftSidePoint = cube.transform.TransformPoint(new Vector3(0f, -0.5f, -0.5f));
        var rightSidePoint = cube.transform.TransformPoint(new Vector3(0f, -0.5f, 0.50f));
        // The edges of the opening lie half the width on each side of the center along the wall,
        // at y 0.
        var middlePointA = new Vector3(centerPoint.x, 0, centerPoint.z) - cube.transform.TransformDirection(new Vector3(0, 0, width/2));
        var middlePointB = new Vector3(centerPoint.x, 0, centerPoint.z) + cube.transform.TransformDirection(new Vector3(0, 0, width/2));
        var cubes = new List<GameObject>();
        cubes.Add(CreateCube(leftSidePoint, middlePointA)); //add side left
        cubes.Add(CreateCube(middlePointB, rightSidePoint)); //add side right
        if (centerPoint.y > 0.01f) //add floor if centerpoint is higher
        {
            cubes.Add(CreateCube(middlePointA, middlePointB, centerPoint.y));
        }
        if (height > 0)
        {
            // The top piece starts at height plus centerPoint.y and reaches up to 2.5: center y
            // 0.8 and height 1.2 give a piece from 2.0 to 2.5.
            var upOffset = new Vector3(0, height + centerPoint.y, 0);
            var upA = middlePointA + upOffset;
            var upB = middlePointB + upOffset;
            cubes.Add(CreateCube(upA, upB, 2.5f - upOffset.y));
        }
        // The original cube is deactivated, not destroyed, and the returned pieces take its place.
        cube.SetActive(false); 
        return cubes;
    }

    public static GameObject CreateCube(Vector3 PointA, Vector3 PointB, float height = 2.5f)
    {
        var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        cube.GetComponent<Renderer>().sharedMaterial = Materials.Walls;
        SetCubeByPoints(cube, PointA, PointB, height);
        return cube;
    }

    public static void SetStandardMaterialMode(Material material, BlendMode blendMode) {
        // Sets the Standard shader's blend factors, depth write, alpha keywords and render queue
        // for each mode.
        switch (blendMode)
        {
            case BlendMode.Opaque:
                material.SetOverrideTag("RenderType", "");
                material.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int) UnityEngine.Rendering.BlendMode.Zero);
                material.SetInt("_ZWrite", 1);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                // A render queue of -1 falls back to the shader's own queue; 2450 below is the
                // alpha-test queue, and 3000 is the transparent queue.
                material.renderQueue = -1;
                break;
            case BlendMode.Cutout:
                material.SetOverrideTag("RenderType", "TransparentCutout");
                material.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int) UnityEngine.Rendering.BlendMode.Zero);
                material.SetInt("_ZWrite", 1);
                material.EnableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 2450;
                break;
            case BlendMode.Fade:
                material.SetOverrideTag("RenderType", "Transparent");
                // Fade scales color by alpha, while Transparent below uses source factor One for
                // premultiplied color; both turn depth writes off.
                material.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.SrcAlpha);
                material.SetInt("_DstBlend", (int) UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.EnableKeyword("_ALPHABLEND_ON");
                material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 3000;
                break;
            case BlendMode.Transparent:
                material.SetOverrideTag("RenderType", "Transparent");
                material.SetInt("_SrcBlend", (int) UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int) UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 3000;
                break;
        }
    }
}
