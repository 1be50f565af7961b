/*
 * Pushes two bodies apart along a contact normal when their contact points overlap, splitting the
 * correction by inverse mass.
 */
using UnityEngine;

namespace RALNELIO {
	public class PositionConstraint : ArrayCacheItem {
		public Body bodyA;
		public Body bodyB;
		public Vector2 normal;
		public Vector2 offsetA;
		public Vector2 offsetB;

		public override void Reset() {
			base.Reset();
			bodyA = null;
			bodyB = null;
		}

		/// <summary>
		/// d1 is the gap between contact points along the normal; below 0 they overlap. With
		/// invMass 1 for A, 0 for B and d1 -0.3, k1 is 0.3, so A moves 0.3 against the normal and B
		/// stays.
		/// </summary>
		public void Resolve() {
			float linearA = bodyA.GetInvMass();
			float linearB = bodyB.GetInvMass();
			float linearK = linearA + linearB;
			Vector2 pA = offsetA + bodyA.GetPosition();
			Vector2 pB = offsetB + bodyB.GetPosition();
			float d1 = Vector2.Dot(pB - pA, normal);
			if (d1 < 0f) {
				float k1 = -d1 / linearK;
				Vector2 impulse1 = k1 * normal;
				bodyA.Translate(-linearA * impulse1);
				bodyB.Translate(linearB * impulse1);
			}
		}
	}
}
