/*
 * Abstract input interface with three sources. The placeholder always returns false or zero. The
 * SteamVR source maps primary to the trigger, secondary to touchpad press, menu to the application
 * button and the axis to the touchpad. The desktop source maps primary to the left mouse button,
 * secondary to the right, menu to Escape and the axis to accumulated scroll. The VR trigger edges
 * and the desktop scroll are computed in Update, so it must run once per frame before those
 * queries.
 */
using Valve.VR;
using UnityEngine;

public abstract class CInput {

	/// <summary>
	/// Advances per-frame state; the VR source derives its trigger Down and Up edges here.
	/// </summary>
	public abstract void Update();

	public abstract bool PrimaryButton();
	public abstract bool PrimaryButtonDown();
	public abstract bool PrimaryButtonUp();

	public abstract bool SecondaryButton();
	public abstract bool SecondaryButtonDown();
	public abstract bool SecondaryButtonUp();

	public abstract bool MenuButton();
	public abstract bool MenuButtonDown();
	public abstract bool MenuButtonUp();

	public abstract Vector2 PrimaryAxis();

	public abstract bool PrimaryAxisActive();
	public abstract bool PrimaryAxisDown();
	public abstract bool PrimaryAxisUp();
}

/// <summary>
/// Lets unbound hands be queried safely with no input ever reported.
/// </summary>
public class CInputPlaceholder : CInput {
	public override void Update() {}

	public override bool PrimaryButton() { return false; }
	public override bool PrimaryButtonDown() { return false; }
	public override bool PrimaryButtonUp() { return false; }

	public override bool SecondaryButton() { return false; }
	public override bool SecondaryButtonDown() { return false; }
	public override bool SecondaryButtonUp() { return false; }

	public override bool MenuButton() { return false; }
	public override bool MenuButtonDown() { return false; }
	public override bool MenuButtonUp() { return false; }

	public override Vector2 PrimaryAxis() { return Vector2.zero; }

	public override bool PrimaryAxisActive() { return false; }
	public override bool PrimaryAxisDown() { return false; }
	public override bool PrimaryAxisUp() { return false; }
}

public class CInputVR : CInput {
	public SteamVR_Controller.Device controller;

	private float triggerAxis = 0f;
	private bool triggerPress = false;
	private bool prevTriggerPress = false;

	public CInputVR (SteamVR_Controller.Device controller) {
		this.controller = controller;
	}

	public override void Update() {
		triggerAxis = controller.GetAxis(EVRButtonId.k_EButton_Axis1).x;
		prevTriggerPress = triggerPress;
		// Hysteresis keeps the press from chattering: above 0.75 presses, below 0.5 releases, and
		// in between keeps the last state (0.6 after 0.8 stays pressed).
		if (triggerAxis > 0.75f) {
			triggerPress = true;
		} else if (triggerAxis < 0.5f) {
			triggerPress = false;
		}
	}

	public override bool PrimaryButton() { return triggerPress; }
	/// <summary>
	/// Edges compare this Update with the previous one, so each is true for exactly one Update.
	/// </summary>
	public override bool PrimaryButtonDown() { return triggerPress && !prevTriggerPress; }
	public override bool PrimaryButtonUp() { return !triggerPress && prevTriggerPress; }

	public override bool SecondaryButton() { return controller.GetPress(EVRButtonId.k_EButton_Axis0); }
	public override bool SecondaryButtonDown() { return controller.GetPressDown(EVRButtonId.k_EButton_Axis0); }
	public override bool SecondaryButtonUp() { return controller.GetPressUp(EVRButtonId.k_EButton_Axis0); }

	public override bool MenuButton() { return controller.GetPress(EVRButtonId.k_EButton_ApplicationMenu); }
	public override bool MenuButtonDown() { return controller.GetPressDown(EVRButtonId.k_EButton_ApplicationMenu); }
	public override bool MenuButtonUp() { return controller.GetPressUp(EVRButtonId.k_EButton_ApplicationMenu); }

	public override Vector2 PrimaryAxis() { return controller.GetAxis(EVRButtonId.k_EButton_Axis0); }

	public override bool PrimaryAxisActive() { return controller.GetTouch(EVRButtonId.k_EButton_Axis0); }
	public override bool PrimaryAxisDown() { return controller.GetTouchDown(EVRButtonId.k_EButton_Axis0); }
	public override bool PrimaryAxisUp() { return controller.GetTouchUp(EVRButtonId.k_EButton_Axis0); }
}

public class CInputDesktop : CInput {
	/// <summary>
	/// Accumulates across frames and is never reset, so it acts as an absolute position.
	/// </summary>
	private Vector2 mouseCumulativeScroll;

	public override void Update() {
		// The vertical scroll delta goes into both components at a quarter scale: four notches up
		// add (1, 1).
		mouseCumulativeScroll += new Vector2(Input.mouseScrollDelta.y, Input.mouseScrollDelta.y) * 0.25f;
	}

	public override bool PrimaryButton() { return Input.GetMouseButton(0); }
	public override bool PrimaryButtonDown() { return Input.GetMouseButtonDown(0); }
	public override bool PrimaryButtonUp() { return Input.GetMouseButtonUp(0); }

	public override bool SecondaryButton() { return Input.GetMouseButton(1); }
	public override bool SecondaryButtonDown() { return Input.GetMouseButtonDown(1); }
	public override bool SecondaryButtonUp() { return Input.GetMouseButtonUp(1); }

	public override bool MenuButton() { return Input.GetKey(KeyCode.Escape); }
	public override bool MenuButtonDown() { return Input.GetKeyDown(KeyCode.Escape); }
	public override bool MenuButtonUp() { return Input.GetKeyUp(KeyCode.Escape); }

	public override Vector2 PrimaryAxis() { return mouseCumulativeScroll; }

	/// <summary>
	/// Scroll has no touch state, so the axis always counts as active and never reports edges.
	/// </summary>
	public override bool PrimaryAxisActive() { return true; }
	public override bool PrimaryAxisDown() { return false; }
	public override bool PrimaryAxisUp() { return false; }
}
