/*
 * Resolves one contact's velocities by accumulated impulses over repeated calls. Friction along
 * the tangent is solved first and clamped by the normal impulse from earlier calls; then the
 * normal impulse removes approaching speed. Reset zeroes both totals so a reused constraint starts
 * fresh.
 */
using UnityEngine;

namespace RALNELIO {
	public class VelocityConstraint : ArrayCacheItem {
		public Body bodyA;
		public Body bodyB;
		public Vector2 normal;
		public float normalImpulse;
		public float tangentImpulse;

		public override void Reset() {
			base.Reset();
			bodyA = null;
			bodyB = null;
			normalImpulse = 0f;
			tangentImpulse = 0f;
		}

		public void Resolve() {
			Vector2 vrel = bodyB.GetVelocity() - bodyA.GetVelocity();
			float invMassA = bodyA.GetInvMass();
			float invMassB = bodyB.GetInvMass();
			float invK = invMassA + invMassB;
			
			// Normal rotated a quarter turn clockwise: normal (0, 1) gives tangent (1, 0).
			Vector2 tangent = new Vector2(normal.y, -normal.x);
			float vt = Vector2.Dot(vrel, tangent);
			float tangentImpulse = -vt / invK;
			// Total friction impulse is kept within ±sqrt(frictionA * frictionB) times the normal
			// total. With friction 0.2 on both and a normal total of 5, that is ±1. Only the
			// change from the previous total is applied.
			float sqrtFriction = Mathf.Sqrt(bodyA.GetFriction() * bodyB.GetFriction());
			float maxImpulse = sqrtFriction * this.normalImpulse;
			float newTangentImpulse = Mathf.Clamp(this.tangentImpulse + tangentImpulse, -maxImpulse, maxImpulse);
			tangentImpulse = newTangentImpulse - this.tangentImpulse;
			this.tangentImpulse = newTangentImpulse;
			Vector2 tangentImpulseVec = tangentImpulse * tangent;
			bodyA.AddVelocity(-invMassA * tangentImpulseVec);
			bodyB.AddVelocity(invMassB * tangentImpulseVec);

			float vn = Vector2.Dot(vrel, normal);
			float normalImpulse = -vn / invK;
			// The normal total never goes below 0, so the contact can push but never pull: with a
			// total of 2 and a step of -3, the new total is 0 and -2 is applied.
			float newNormalImpulse = Mathf.Max(this.normalImpulse + normalImpulse, 0f);
			normalImpulse = newNormalImpulse - this.normalImpulse;
			this.normalImpulse = newNormalImpulse;
			Vector2 normalImpulseVec = normalImpulse * normal;
			bodyA.AddVelocity(-invMassA * normalImpulseVec);
			bodyB.AddVelocity(invMassB * normalImpulseVec);
		}
	}
}
