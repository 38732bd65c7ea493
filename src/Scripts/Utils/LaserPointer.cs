/*
 * Singleton that draws a laser as a two-point LineRenderer. Its colour comes from one of three
 * inspector gradients or a single solid colour, and the SetFrom overloads all set the endpoints
 * and show the line.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

[RequireComponent(typeof(LineRenderer))]
public class LaserPointer : Singleton<LaserPointer> {
	public enum LaserPointerColor {
		Normal,
		Highlighted,
		Invalid
	}

	public Gradient normalColor;
	public Gradient highlightedColor;
	public Gradient invalidColor;

	private LineRenderer lineRender;

	void Awake () {
		base.Awake();
		// The renderer is fetched before SetColor, which writes to it.
		lineRender = GetComponent<LineRenderer>();
		SetColor(LaserPointerColor.Normal);
	}

	public void SetColor (LaserPointerColor c) {
		switch (c) {
		case LaserPointerColor.Normal:
			lineRender.colorGradient = normalColor;
			break;
		case LaserPointerColor.Highlighted:
			lineRender.colorGradient = highlightedColor;
			break;
		case LaserPointerColor.Invalid:
			lineRender.colorGradient = invalidColor;
			break;
		}
	}

	public void SetColor (Color c) {
		Gradient gradient = new Gradient();
		// One colour key and one alpha key give a uniform, fully opaque colour along the whole
		// line.
		gradient.colorKeys = new GradientColorKey[] { new GradientColorKey(c, 0f) };
		gradient.alphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f) };
		lineRender.colorGradient = gradient;
	}

	public void Show () {
		lineRender.enabled = true;
	}

	public void Hide () {
		lineRender.enabled = false;
	}

	public void SetFromTransform (Transform transform, float maxDistance = 100f) {
		SetFromRay(transform.position, transform.forward, maxDistance);
	}

	public void SetFromRay (Vector3 origin, Vector3 direction, float maxDistance = 100f) {
		SetFromRay(new Ray(origin, direction), maxDistance);
	}

	public void SetFromRay (Ray ray, float maxDistance = 100f) {
		// The end is origin plus direction times maxDistance, not clipped against geometry. A
		// non-unit direction therefore changes the drawn length.
		lineRender.SetPositions(new Vector3[] {
			ray.origin,
			ray.origin + ray.direction * maxDistance
		});
		Show();
	}
}
