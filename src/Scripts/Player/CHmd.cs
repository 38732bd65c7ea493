/*
 * Exposes the VR headset and tracking-origin poses from the SteamVR Player singleton and derives a
 * floor-level feet point from them. The feet point is the head projected onto the plane through
 * the origin perpendicular to the origin's up axis. Setting it moves the tracking origin rather
 * than the head.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class CHmd {
	public Transform HeadTransform { get { return Player.instance.hmdTransform; } }
	/// <summary>
	/// Falls back to Vector3.zero when the headset transform is missing, so FeetPosition then
	/// resolves to the origin itself.
	/// </summary>
	public Vector3 HeadPosition { get { return Player.instance.hmdTransform ? Player.instance.hmdTransform.position : Vector3.zero; } }
	public Quaternion HeadRotation { get { return Player.instance.hmdTransform.rotation; } }

	public Transform OriginTransform { get { return Player.instance.trackingOriginTransform; } }
	public Vector3 OriginPosition { get { return Player.instance.trackingOriginTransform.position; } }
	public Quaternion OriginRotation { get { return Player.instance.trackingOriginTransform.rotation; } }

	public Vector3 FeetPosition {
		get {
			// Example: head (1,1.7,2), origin (0,0,0), up Y gives offset (1,1.7,2), projected
			// (1,0,2), so feet are (1,0,2).
			Vector3 offset = HeadPosition - OriginPosition;
			return OriginPosition + Vector3.ProjectOnPlane(offset, OriginTransform.up);
		}

		set {
			// Shifts the origin by the gap between value and the current feet, e.g. feet (1,0,2)
			// set to (3,0,0) moves the origin to (2,0,-2).
			Vector3 offset = FeetPosition - OriginPosition;
			OriginTransform.position = value - offset;
		}
	}
}
