/*
 * Renders a prop prefab into a 512-pixel square texture for use as an icon. One scene instance
 * registers itself in Awake and stays inactive. RenderProp activates it, poses a copy of the
 * prefab under it, aims the camera, renders into a temporary render texture, reads the pixels
 * back, then cleans up and deactivates again.
 */
using UnityEngine;

public class PropRenderer : MonoBehaviour
{
    public Camera cameraForRendering;
    public int targetLayer;
    static PropRenderer instance;

    void Awake()
    {
        instance = this;
        // Kept inactive so the camera does not draw every frame; RenderProp relies on this Awake
        // having set the instance.
        gameObject.SetActive(false);
    }

    public static Texture2D RenderProp(PropTemplate propTemplate)
    {
        instance.gameObject.SetActive(true);

        var instantiated = Instantiate(propTemplate.prefab);

        instantiated.transform.parent = instance.transform;
        instantiated.transform.localPosition = Vector3.zero;
        instantiated.transform.localScale = Vector3.one;
        // Turns the copy to face Vector3.back relative to the renderer, so its front faces the
        // camera.
        instantiated.transform.localRotation = Quaternion.LookRotation(Vector3.back, Vector3.up);

        Vector3 cameraLookPos = instantiated.transform.position;
        // Aims at half the prop's top height: with distanceFromFloor 0.2 and dimensions.y 1.8, the
        // look point is 1.0 above the pivot.
        cameraLookPos.y += (propTemplate.distanceFromFloor + propTemplate.dimensions.y) * 0.5f;

        var camTransform = instance.cameraForRendering.transform;
        camTransform.position = cameraLookPos - camTransform.forward * propTemplate.distanceFromCamera;

        //Change layer for all children
        foreach (var renderer in instantiated.GetComponentsInChildren<Renderer>())
        {
            renderer.gameObject.layer = instance.targetLayer;
        }

        //Do the rendering
        const int iconSize = 512;
        RenderTexture renderedTexture = RenderTexture.GetTemporary(iconSize, iconSize, 16);
        // ReadPixels copies from the active render texture, so this must be set before reading.
        RenderTexture.active = renderedTexture;

        instance.cameraForRendering.targetTexture = renderedTexture;
        instance.cameraForRendering.Render();

        Texture2D renderedImage = new Texture2D(renderedTexture.width, renderedTexture.height);
        renderedImage.name = instantiated.name;
        renderedImage.ReadPixels(new Rect(0, 0, renderedImage.width, renderedImage.height), 0, 0);
        renderedImage.Apply();

        // Destroy is deferred to the end of the frame, so the copy is moved far away first.
        instantiated.transform.position = Vector3.one * 9999;
        Destroy(instantiated);

        instance.cameraForRendering.targetTexture = null;
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(renderedTexture);
        instance.gameObject.SetActive(false);
        return renderedImage;
    }
}
