/*
 * Attaches an outline to an object by giving each active child MeshRenderer that has a MeshFilter
 * its own child named "Outline", which draws the same mesh with one shared outline material.
 * AddOutline or GetOutline set up the component. SetColor and SetWidth change that material, so
 * they affect every outline renderer at once, and Show and Hide toggle them together. CheckOutline
 * rebuilds the renderers after the child hierarchy changes, and OnDestroy destroys the material
 * only if this component created it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Outline : MonoBehaviour
{
    [NonSerialized]
    public Material outlineMaterial;
    [NonSerialized]
    public List<MeshRenderer> outlineRenderers = new List<MeshRenderer>();

    /// <summary>
    /// Starts true, so outline renderers are created disabled until Show is called.
    /// </summary>
    bool isHidden = true;
    /// <summary>
    /// True only when AddOutline built the material itself, so a material passed in by the caller
    /// is never destroyed here.
    /// </summary>
    bool ownsMaterial;

    /// <summary>
    /// If the object already has an Outline, it is returned as is, and the passed material, the
    /// white color and the width are not applied.
    /// </summary>
    public static Outline AddOutline (GameObject obj, Material outlineMaterial = null)
    {
        var outline = obj.GetComponent<Outline>();
        if(outline != null)
        {
            return outline;
        }

        outline = obj.AddComponent<Outline>();
        outline.ownsMaterial = outlineMaterial == null;
        outline.outlineMaterial = outlineMaterial ?? new Material(Shader.Find("Valve/VR/Silhouette"));
        outline.SetColor(Color.white);
        outline.SetWidth(0.01f);
        outline.CreateOutlineRenderers();

        return outline;
    }

    public static Outline GetOutline (GameObject obj)
    {
        var outline = obj.GetComponent<Outline>();
        if(outline == null)
        {
            outline = Outline.AddOutline(obj);
        }
        return outline;
    }

    public void CheckOutline ()
    {
        for(int i = outlineRenderers.Count - 1; i >= 0; i--)
        {
            var outRender = outlineRenderers[i];
            outlineRenderers.Remove(outRender);
            Destroy(outRender.gameObject);
        }

        CreateOutlineRenderers();
    }

    void CreateOutlineRenderers ()
    {
        // Destroy is deferred to the end of the frame, so during CheckOutline the old "Outline"
        // children are still found here, and the name check below skips them. Inactive children
        // are not returned and get no outline.
        var renderers = gameObject.GetComponentsInChildren<MeshRenderer>();
        foreach(var rend in renderers)
        {
            // other outlines' renderers get no outline of their own
            if(rend.name == "Outline") continue;

            var filter = rend.GetComponent<MeshFilter>();
            if(filter == null) continue;

            var outlineObject = new GameObject("Outline");
            // An identity local transform lines the outline mesh up with its source renderer and
            // makes it follow that renderer as it moves.
            outlineObject.transform.parent = rend.transform;
            outlineObject.transform.localPosition = Vector3.zero;
            outlineObject.transform.localRotation = Quaternion.identity;
            outlineObject.transform.localScale = Vector3.one;

            var outlineFilter = outlineObject.AddComponent<MeshFilter>();

            outlineFilter.sharedMesh = filter.sharedMesh;

            var outlineRend = outlineObject.AddComponent<MeshRenderer>();
            outlineRend.sharedMaterial = outlineMaterial;
            outlineRend.enabled = !isHidden;


            outlineRenderers.Add(outlineRend);
        }
    }

    void OnDestroy ()
    {
        if(ownsMaterial)
        {
            Destroy(outlineMaterial);
        }
    }

    public Outline SetColor (Color color)
    {
        if(outlineMaterial.shader.name == "Valve/VR/Silhouette")
        {
            outlineMaterial.SetColor("g_vOutlineColor", color);
        }
        else
        {
            outlineMaterial.SetColor("_Color", color);
        }
        return this;
    }

    /// <summary>
    /// Only the silhouette shader has a width property; with any other material this call does
    /// nothing.
    /// </summary>
    public void SetWidth (float width)
    {
        if(outlineMaterial.shader.name == "Valve/VR/Silhouette")
        {
            outlineMaterial.SetFloat("g_flOutlineWidth", width);
        }
    }

    public Outline Hide ()
    {
        if(!isHidden)
        {
            isHidden = true;
            foreach(MeshRenderer outlineRend in outlineRenderers)
            {
                outlineRend.enabled = false;
            }
        }
        return this;
    }

    public Outline Show ()
    {
        if(isHidden)
        {
            isHidden = false;
            foreach(MeshRenderer outlineRend in outlineRenderers)
            {
                outlineRend.enabled = true;
            }
        }
        return this;
    }
}
