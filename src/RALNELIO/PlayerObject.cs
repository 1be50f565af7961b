/*
 * Links a Unity Transform to its physics body and writes positions back to it.
 */
using UnityEngine;

namespace RALNELIO {
	public class PlayerObject {
		Transform transform;
		public Body body;

		public PlayerObject(Transform transform) {
			this.transform = transform;
		}

		public void SetPosition(Vector2 position) {
			transform.position = position;
		}
	}
}
