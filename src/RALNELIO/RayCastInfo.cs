/*
 * Holds one ray-cast hit's body, shape, point, normal and fraction; Copy overwrites each field
 * from another instance.
 */
using UnityEngine;

namespace RALNELIO {
	public struct RayCastInfo {
		public Body body;
		public Shape shape;
		public Vector2 point;
		public Vector2 normal;
		public float fraction;

		public void Copy(RayCastInfo other) {
			body = other.body;
			shape = other.shape;
			point = other.point;
			normal = other.normal;
			fraction = other.fraction;
		}
	}
}
