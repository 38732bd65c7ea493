/*
 * Lets hands grab a rigidbody through physics. On a primary press by the hovering hand, a
 * connection is built from a marker parented to the hand and a free proxy rigidbody jointed to the
 * object. Each Update sets proxy velocities that close the gap to the markers in one frame, and
 * the joints drag the object along. Releasing primary destroys that connection, raising onDropped.
 * When the last connection goes, estimated velocities are applied so the object is thrown.
 */
using System.Collections.Generic;
using UnityEngine;

public class PickableConnection {
	public CHand hand;
	public GameObject proxyHand;
	public GameObject attachedHand;

	public Vector3 proxyHandPosOffsetToHand;
	public Quaternion proxyHandRotOffsetToHand;
}


[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(CHoverable))]
[RequireComponent(typeof(Valve.VR.InteractionSystem.VelocityEstimator))]
public class CPickable : MonoBehaviour {

	/// <summary>
	/// When true, the virtual hands get visible coloured spheres and connect and disconnect events
	/// are logged.
	/// </summary>
	private static bool debugHandsAndLog = false;

	public enum ConnectionType {
		Fixed,
		Spring
	}

	public ConnectionType connectionType;
	public List<PickableConnection> connections = new List<PickableConnection>();

	/// <summary>
	/// Update drives the proxies only while this is true.
	/// </summary>
	private bool updatingConnections = true;

	public bool isBeingHeld {
		get {
			return connections.Count > 0;
		}
	}

	private Rigidbody pickableRigidbody;
	private Valve.VR.InteractionSystem.VelocityEstimator pickableVelocityEstimator;
	private Vector3 posOffsetToHand;
	private Quaternion rotOffsetToHand;

	public delegate void OnPickedOrDropped(PickableConnection connection);
	public event OnPickedOrDropped onPicked;
	public event OnPickedOrDropped onDropped;

	private CHoverable hoverable;

	void Awake () {
		pickableRigidbody = GetComponent<Rigidbody>();
		pickableVelocityEstimator = GetComponent<Valve.VR.InteractionSystem.VelocityEstimator>();
		hoverable = GetComponent<CHoverable>();
	}

	/// <summary>
	/// Returns an empty object. The debug sphere's collider is removed at once so it cannot touch
	/// the physics scene.
	/// </summary>
	GameObject CreateVirtualHand (Color color, float scale = 0.025f) {
		GameObject virtualHand = new GameObject();

		if (debugHandsAndLog) {
			GameObject debugSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			debugSphere.transform.localScale = Vector3.one * scale;
			debugSphere.GetComponent<Renderer>().material.color = color;
			GameObject.DestroyImmediate(debugSphere.GetComponent<SphereCollider>());
			debugSphere.transform.parent = virtualHand.transform;
		}
		
		return virtualHand;
	}

	void CreateConnection (CHand hand) {
		if (debugHandsAndLog) Debug.Log("Pickable2 - Connecting " + hand.transform.name + " with " + transform.name);

		PickableConnection newConnection = new PickableConnection();
		newConnection.hand = hand;

		// ATTACHED HAND (sphere that represents the relative point of where the object was hit in reference to the hand)
		newConnection.attachedHand = CreateVirtualHand(Color.blue, 0.025f);
		newConnection.attachedHand.transform.name = "AttachedHand";
		// Parented to the hand at its position, so it follows the hand exactly.
		newConnection.attachedHand.transform.parent = newConnection.hand.transform;
		newConnection.attachedHand.transform.position = newConnection.hand.transform.position;

		// PROXY HAND (sphere that always stays on top of the Attached virtual hand, using physics)
		newConnection.proxyHand = CreateVirtualHand(Color.yellow, 0.03f);
		newConnection.proxyHand.transform.position = newConnection.attachedHand.transform.position;
		newConnection.proxyHand.name = "ProxyHand";

		// Without gravity or collisions, the proxy moves only by the velocities set in
		// UpdateConnections. The raised angular limit keeps those computed spins from being
		// clamped.
		Rigidbody proxyRigidbody = newConnection.proxyHand.AddComponent<Rigidbody>();
		proxyRigidbody.useGravity = false;
		proxyRigidbody.isKinematic = false;
		proxyRigidbody.mass = 70f;
		proxyRigidbody.detectCollisions = false;
		proxyRigidbody.maxAngularVelocity = 10000;

		switch (connectionType) {
		case ConnectionType.Fixed:
			FixedJoint fj = newConnection.proxyHand.AddComponent<FixedJoint>();
			fj.connectedBody = pickableRigidbody;
			fj.enablePreprocessing = true;
			break;
		case ConnectionType.Spring:
			SpringJoint sj = newConnection.proxyHand.AddComponent<SpringJoint>();
			sj.connectedBody = pickableRigidbody;
			sj.enablePreprocessing = false;
			// Zero rest range makes the spring pull the object toward the proxy's position.
			sj.maxDistance = 0f;
			sj.minDistance = 0f;
			sj.damper = 5f;
			sj.spring = 200f;
			break;
		}

		// onPicked fires before the connection is added, so on a first grab handlers still see
		// isBeingHeld as false.
		if (onPicked != null) onPicked.Invoke(newConnection);

		pickableVelocityEstimator.BeginEstimatingVelocity();

		connections.Add(newConnection);
	}

	void UpdateConnections () {
		for (int i = 0; i < connections.Count; i++) {
			PickableConnection connection = connections[i];
			Rigidbody proxyRigidbody = connection.proxyHand.GetComponent<Rigidbody>();

			// Guards the division below when no time has passed, such as a paused frame.
			if (Time.deltaTime < 0.000001f) {
				proxyRigidbody.angularVelocity = Vector3.zero;
				proxyRigidbody.velocity = Vector3.zero;
			} else {
				// Velocity that would close the position gap in exactly one step.
				proxyRigidbody.velocity = (connection.attachedHand.transform.position - proxyRigidbody.transform.position) / Time.deltaTime;

				Vector3 axis;
				float angle;
				Quaternion q = Quaternion.Inverse(proxyRigidbody.transform.rotation) * connection.attachedHand.transform.rotation;
				q.ToAngleAxis(out angle, out axis);	

				// ToAngleAxis gives 0 to 360; this folds it into -180 to 180. 350 becomes -10 and
				// 10 stays 10, so the proxy turns the short way.
				if (angle < 180f) angle = angle + 360f;
				if (angle > 180f) angle = angle - 360f;

				// The axis is relative to the proxy's rotation, so it is turned into world space.
				Vector3 angularTarget = proxyRigidbody.transform.TransformDirection(axis);

				if (Mathf.Abs(angle) < 0.000001f) {
					proxyRigidbody.angularVelocity = Vector3.zero;
				} else {
					// Radians per second that close the rotation gap in one step.
					proxyRigidbody.angularVelocity = angularTarget * angle * Mathf.Deg2Rad / Time.deltaTime;
					proxyRigidbody.ResetInertiaTensor();
				}
			}
		}
	}

	void DestroyConnection (PickableConnection connection) {
		if (onDropped != null) {
			onDropped(connection);
		}

		if (debugHandsAndLog) Debug.Log("Pickable2 - Disconnecting " + connection.hand.transform.name + " with " + transform.name);
		Destroy(connection.attachedHand);
		Destroy(connection.proxyHand);

		// A count of one means this is the last hand, since removal happens below. The thrown
		// speed is capped at 10.
		if (connections.Count == 1) {
			pickableRigidbody.useGravity = true;

			pickableVelocityEstimator.FinishEstimatingVelocity();
			pickableRigidbody.velocity = Vector3.ClampMagnitude(pickableVelocityEstimator.GetVelocityEstimate(), 10f);
			pickableRigidbody.angularVelocity = pickableVelocityEstimator.GetAngularVelocityEstimate();
		}

		connections.Remove(connection);
	}

	void Update () {
		if (hoverable.hoveredBy != null && hoverable.hoveredBy.input.PrimaryButtonDown()) {
			CreateConnection(hoverable.hoveredBy);
		}
		
		// Runs backward because DestroyConnection removes from the list.
		for (int i = connections.Count - 1; i >= 0; i--) {
			PickableConnection connection = connections[i];
			if (connection.hand.input.PrimaryButtonUp()) {
				DestroyConnection(connection);
			}
		}

		if (updatingConnections) {
			UpdateConnections();
		}
	}
}
