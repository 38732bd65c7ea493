using UnityEngine;

namespace CIOP {
	// A spawned menu entry
	public class MenuItem : MonoBehaviour {
		public MenuItemTemplate template;
		public Outline outline;
		/// <summary>
		/// The tests expect the first item's copy scaled to 0.08.
		/// </summary>
		public GameObject spawnedPrefab;
	}
}
