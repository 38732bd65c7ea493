/*
 * Marks an object as hoverable by a hand, drawing a red outline while hovered and raising start
 * and end events for listeners.
 */
using System;
using UnityEngine;
using Valve.VR.InteractionSystem;

public class CHoverable : MonoBehaviour {
	public GameMode requiredMode;
	public bool requireFocus = true;

	[NonSerialized] public CHand hoveredBy;
	[NonSerialized] public Outline outline;

	public delegate void HoverStateChanged(CHand hand);
	public event HoverStateChanged onHoverStart;
	public event HoverStateChanged onHoverEnd;

	void Awake () {
		// The outline is created here, so the Fire methods depend on Awake having run first.
		outline = Outline.AddOutline(gameObject);
	}

	public void FireHoverStart (CHand hand) {
		outline.SetColor(Color.red);
		outline.Show();

		hoveredBy = hand;
		if (onHoverStart != null) onHoverStart.Invoke(hand);
	}

	public void FireHoverEnd (CHand hand) {
		outline.Hide();

		// Clears the owner only when the ending hand is the recorded one, so one hand ending its
		// hover leaves another hand's claim in place.
		if (hoveredBy == hand) hoveredBy = null;
		if (onHoverEnd != null) onHoverEnd.Invoke(hand);
	}
}
