/*
 * Opens a fan of selectable items around the player's feet when a targeted hand presses its menu
 * button. While it is open, the hand picks an item by moving near it and releasing the primary
 * button. A pick either replaces the fan with the item's children or gives the item's object to
 * the tool manager. Update treats an empty spawnedMenuItems as "closed" and otherwise runs
 * UpdateMenu against currentHand each frame. Focus is taken from FocusManager on opening and
 * released on a menu-button close or a leaf pick. OnFocusLost hides the items when focus moves
 * elsewhere.
 */
using System.Collections.Generic;
using UnityEngine;
using CIOP;

public class VirtualMenu : Singleton<VirtualMenu>, FocusGrabber {
	/// <summary>
	/// Flag mask: either or both hands may open the menu. The left hand is checked first, so it
	/// wins if both press in the same frame.
	/// </summary>
	public CHandType targetHand;
	/// <summary>
	/// The hand that opened the menu; UpdateMenu reads it every frame, so it is set before ShowMenu
	/// and cleared on close.
	/// </summary>
	private CHand currentHand;

	public float circleRadius = 0.5f;
	public float angleBetweenItems = 25f;

	/// <summary>
	/// Fraction of the head's local height at which the fan hovers: 0.6 with the head at 1.7 puts
	/// it 1.02 above the feet.
	/// </summary>
	[Range(0, 1)]
	public float heightPercentage = 0.6f;

	/// <summary>
	/// SmoothDamp's velocity state, kept between frames so the follow motion stays continuous.
	/// </summary>
	private Vector3 posVelocity;

	public delegate void MenuItemSelectedDelegate(MenuItem item);
	public event MenuItemSelectedDelegate onMenuItemSelected;

	private List<MenuItem> spawnedMenuItems = new List<MenuItem>();

	void Update () {
		if (spawnedMenuItems.Count == 0) {
			if (FocusManager.instance.FocusAvailable()) {
				if ((targetHand & CHandType.Left) != 0 && CPlayer.LeftHand.input.MenuButtonDown()) {
					currentHand = CPlayer.LeftHand;
					ShowMenu();
				} else if ((targetHand & CHandType.Right) != 0 && CPlayer.RightHand.input.MenuButtonDown()) {
					currentHand = CPlayer.RightHand;
					ShowMenu();
				}
			}
		} else {
			// A second menu press while open closes the menu and hands focus back.
			if (currentHand.input.MenuButtonDown()) {
				FocusManager.instance.SetFocus(null);
				HideMenu();
				currentHand = null;
			} else {
				UpdateMenu();
			}
		}
	}
	
	/// <summary>
	/// With no argument this opens the root list and re-anchors the fan at the feet, facing the
	/// head's horizontal direction. Submenus pass child lists and keep the current placement.
	/// </summary>
	void ShowMenu (List<MenuItemTemplate> usedMenuItems = null) {
		if (usedMenuItems == null) {
			// The head's forward is flattened to the horizontal plane so the fan stays level when
			// the player looks up or down.
			transform.rotation = Quaternion.LookRotation(new Vector3(CPlayer.Hmd.HeadTransform.forward.x, 0, CPlayer.Hmd.HeadTransform.forward.z));
			transform.position = CPlayer.Hmd.FeetPosition;

			usedMenuItems = MenuManager.instance.rootMenuItems;
		}

		FocusManager.instance.SetFocus(this);

		// Half the total spread, so items centre on local forward: 25 degrees apart with 3 items
		// gives totalAngle 25 and items at -25, 0 and 25 degrees.
		float totalAngle = (angleBetweenItems * (usedMenuItems.Count - 1)) / 2f;
		for (int i = 0; i < usedMenuItems.Count; i++) {
			float angleInRadians = (((angleBetweenItems * i) - totalAngle) * Mathf.Deg2Rad);
			// An angle of 0 gives (0, 0, 1) times the radius, straight ahead in the menu's local
			// space.
			Vector3 itemPos = new Vector3(Mathf.Sin(angleInRadians), 0, Mathf.Cos(angleInRadians)) * circleRadius;

			GameObject menuItemObj = new GameObject("MenuItem");
			menuItemObj.transform.parent = transform;
			menuItemObj.transform.localPosition = itemPos;
			menuItemObj.transform.localScale = Vector3.one;
			// Turns each item to face back toward the fan's centre.
			menuItemObj.transform.localRotation = Quaternion.LookRotation(new Vector3(-itemPos.x, 0, -itemPos.z));

			MenuItemTemplate itemTemplate = usedMenuItems[i];

			GameObject itemObj = Instantiate(itemTemplate.TargetObject, menuItemObj.transform);
			itemObj.transform.localPosition = Vector3.zero;
			// Starting scale only; UpdateMenu overwrites it every frame from the hand distance.
			itemObj.transform.localScale = Vector3.one * 0.1f;
			itemObj.transform.localRotation = Quaternion.identity;

			// The label sits 0.25 above the item, turned half a turn about up and tipped 15
			// degrees about right.
			GameObject textObj = new GameObject("Text Label") {
				transform = {
					parent = menuItemObj.transform,
					localPosition = new Vector3(0, 0.25f, 0),
					localScale = Vector3.one,
					localRotation = Quaternion.AngleAxis(180, Vector3.up) * Quaternion.AngleAxis(15, Vector3.right)
				}
			};
			TextMesh textMesh = textObj.AddComponent<TextMesh>();
			textMesh.characterSize = 0.005f;
			textMesh.fontSize = 64;
			textMesh.anchor = TextAnchor.MiddleCenter;
			textMesh.text = itemTemplate.Name;

			// The MenuItem keeps the template, outline and spawned prefab that highlighting and
			// selection need later.
			MenuItem item = menuItemObj.AddComponent<MenuItem>();
			item.template = itemTemplate;
			item.outline = Outline.AddOutline(itemObj);
			item.spawnedPrefab = itemObj;

			spawnedMenuItems.Add(item);
		}
	}

	void HideMenu () {
		if (spawnedMenuItems.Count > 0) {
			for (int i = spawnedMenuItems.Count - 1; i >= 0; i--) {
				// Destroying the wrapper also removes its prefab and label children. The list is
				// cleared afterwards because Destroy only takes effect later in the frame.
				Destroy(spawnedMenuItems[i].gameObject);
			}
			spawnedMenuItems.Clear();
		}
	}

	void UpdateMenu () {
		// Height offset along the tracking origin's up axis, scaled from the head's local height.
		Vector3 desiredPos = (CPlayer.Hmd.OriginTransform.up * CPlayer.Hmd.HeadTransform.localPosition.y) * heightPercentage;

		transform.position = Vector3.SmoothDamp(transform.position, CPlayer.Hmd.FeetPosition + desiredPos, ref posVelocity, 0.3f);
		
		MenuItem highlightedItem = null;
		// 0.18 is the farthest an item can be highlighted from. It shrinks to each closer hit, so
		// only the nearest item within range keeps its outline.
		float highlightedDist = 0.18f;
		for (int i = 0; i < spawnedMenuItems.Count; i++) {
			MenuItem item = spawnedMenuItems[i];
			float distFromHand = Vector3.Distance(currentHand.transform.position, item.transform.position);
			// Scale comes from distance through Utils.Map, with an input range of 0.15–0.6 and an
			// output range of 0.15–0.1.
			float scale = Utils.Map(distFromHand, 0.15f, 0.6f, 0.15f, 0.1f);
			item.spawnedPrefab.transform.localScale = Vector3.one * scale;

			if (distFromHand < highlightedDist) {
				if (highlightedItem != null) {
					highlightedItem.outline.Hide();
				}
				item.outline.Show();
				highlightedItem = item;
				highlightedDist = distFromHand;
			} else {
				item.outline.Hide();
			}
		}

		// Selection happens on release of the primary button, not on press.
		if (highlightedItem != null && currentHand.input.PrimaryButtonUp()) {
			if (onMenuItemSelected != null) {
				onMenuItemSelected.Invoke(highlightedItem);
			}
			
			// Items with children swap the fan for a submenu, keeping focus and currentHand.
			if (highlightedItem.template.Childrens.Count > 0) {
				HideMenu();
				ShowMenu(highlightedItem.template.Childrens);
			} else {
				highlightedItem.outline.Hide();
				GameObject g = highlightedItem.spawnedPrefab;
				// The prefab is detached before HideMenu so it survives the fan's destruction and
				// can be passed on as the tool's object.
				g.transform.parent = null;
				FocusManager.instance.SetFocus(null);

				HandToolManagerVR.instance.SetTool(highlightedItem.template.Tool, currentHand, g, highlightedItem.template);
				HideMenu();

				currentHand = null;
			}
		}
	}

	/// <summary>
	/// Only the items are removed here; currentHand is left as it was.
	/// </summary>
	public void OnFocusLost () {
		HideMenu();
	}
}
