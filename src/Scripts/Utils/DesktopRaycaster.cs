/*
 * On a left click while nothing holds focus, casts a ray up to 200 units from the desktop camera
 * through the mouse. It calls Interact on a PropDeprecated found on the hit collider or its
 * parents.
 */
using UnityEngine;

public class DesktopRaycaster : MonoBehaviour {
	void Update () {
		if (FocusManager.instance.HasFocus(null) && CPlayer.DesktopInput.PrimaryButtonDown()) {
			float maxDistance = 200f; 

			Ray cursorRay = HandToolManagerDesktop.instance.desktopCamera.ScreenPointToRay(Input.mousePosition);
			Debug.Log("Raycasting...");
			RaycastHit hit;
			if (Physics.Raycast(cursorRay, out hit, maxDistance)) {
				PropDeprecated possibleProp = hit.collider.GetComponentInParent<PropDeprecated>();
				if (possibleProp != null) {
					possibleProp.Interact();
				}
			}
		}
	}
}
