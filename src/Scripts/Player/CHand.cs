/*
 * Represents one controller hand, holding its transform and input source. It starts with a
 * do-nothing input until Init binds a SteamVR hand. UpdateHovering finds the nearest CHoverable
 * inside a box in front of the hand and fires hover start and end events, but only when that
 * nearest target changes.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class CHand {
	private string name;

	public CInput input = new CInputPlaceholder();

	public Transform transform;

	private GameObject debugCube;

	/// <summary>
	/// uint.MaxValue marks "not bound", so Init binds a hand only once and ignores hands without a
	/// controller.
	/// </summary>
	public uint controllerIndex = uint.MaxValue;

	public void Init (Hand hand, string name) {
		if (controllerIndex == uint.MaxValue && hand != null && hand.controller != null) {
			this.name = name;
			this.transform = hand.transform;
			this.controllerIndex = hand.controller.index;
			this.input = new CInputVR(hand.controller);

			Debug.Log(this.name + " initialized");
		}
	}

	private CHoverable currentlyHovering;

	private Collider[] overlappingColliders = new Collider[16];

	public void UpdateHovering () {
		if (transform == null) return;

		// The buffer is cleared because the overlap call's returned count is ignored, so entries
		// left from an earlier frame would otherwise be read again. At most 16 colliders are
		// considered.
		for (int i = 0; i < overlappingColliders.Length; i++) {
			overlappingColliders[i] = null;
		}

		// The box centre is 9 cm along forward tilted 30 degrees about the hand's right axis. The
		// size is passed as half extents, giving a 20 cm cube.
		Vector3 boxDirection = Quaternion.AngleAxis(30, transform.right) * transform.forward;
		Vector3 boxCenter = transform.position + boxDirection * 0.09f;
		Vector3 boxSize = Vector3.one * 0.1f;
		Quaternion orientation = transform.rotation;
		Physics.OverlapBoxNonAlloc(boxCenter, boxSize, overlappingColliders, orientation);

		float closestDist = float.MaxValue;
		CHoverable closestHoverable = null;
		
		for (int i = 0; i < overlappingColliders.Length; i++) {
			Collider current = overlappingColliders[i];

			if (current == null) continue;

			CHoverable possibleHoverable = current.GetComponentInParent<CHoverable>();
			if (possibleHoverable == null) continue;

			// Ranks by the distance from the box centre to each collider's nearest point, so
			// several colliders of one hoverable simply compete.
			float currDist = Vector3.Distance(current.ClosestPoint(boxCenter), boxCenter);
			if (currDist < closestDist) {
				closestDist = currDist;
				closestHoverable = possibleHoverable;
			}
		}

		// Events fire only on change: end for the old target, then start for the new one.
		if (closestHoverable == null) {
			if (currentlyHovering != null) {
				currentlyHovering.FireHoverEnd(this);
			}
			currentlyHovering = null;
		} else if (currentlyHovering != closestHoverable) {
			if (currentlyHovering != null) {
				currentlyHovering.FireHoverEnd(this);
			}

			closestHoverable.FireHoverStart(this);
			currentlyHovering = closestHoverable;
		}
	}
}
