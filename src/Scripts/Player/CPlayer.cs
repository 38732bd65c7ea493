/*
 * Holds one player instance whose static properties give global access to the headset, both hands
 * and desktop input. Awake builds these wrappers and stores the instance, so the static accessors
 * only work after it has run. Each frame, Update binds each hand to its SteamVR counterpart,
 * refreshes that hand's input before its hover state, and then updates desktop input.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;

public class CPlayer : MonoBehaviour {
	private static CPlayer Instance;

	private CHmd _Hmd;
	public static CHmd Hmd { get { return Instance._Hmd; } }

	private CHand _LeftHand;
	public static CHand LeftHand { get { return Instance._LeftHand; } }

	private CHand _RightHand;
	public static CHand RightHand { get { return Instance._RightHand; } }

	private CInputDesktop _DesktopInput;
	public static CInputDesktop DesktopInput { get { return Instance._DesktopInput; } }

	private void Awake () {
		_Hmd = new CHmd();
		_LeftHand = new CHand();
		_RightHand = new CHand();
		_DesktopInput = new CInputDesktop();
		Instance = this;
	}

	void Update () {
		// Init runs every frame rather than once, so each hand is re-bound to the current SteamVR
		// hand on every Update.
		LeftHand.Init(Player.instance.leftHand, "Left Hand");
		LeftHand.input.Update();
		LeftHand.UpdateHovering();

		RightHand.Init(Player.instance.rightHand, "Right Hand");
		RightHand.input.Update();
		RightHand.UpdateHovering();

		_DesktopInput.Update();
	}

	public static CHand GetHandFromSteam (Hand steamHand) {
		// Only an exact match with the left hand's controller index selects the left hand; any
		// other index, including an unassigned one, falls through to the right hand.
		if (steamHand.controller.index == Instance._LeftHand.controllerIndex) {
			return Instance._LeftHand;
		} else {
			return Instance._RightHand;
		}
	}
}
