using UnityEngine;

namespace RALNELIO {
	/// <summary>
	/// One contact as told to a body's collision callback: normal points from the other body
	/// toward the receiver, hitOffset is the contact point less the receiver's position, and shape
	/// is the receiver's own shape.
	/// </summary>
	public struct CollisionInfo {
		public Body other;
		public Shape shape;
		public Vector2 normal;
		public Vector2 hitOffset;
		public float existingTime;
	}
}
