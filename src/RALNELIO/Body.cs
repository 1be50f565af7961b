/*
 * Holds one 2D body's state and shapes and advances it each step. ApplyForce turns the accumulated
 * force into velocity, ApplyVelocity moves the position and the matrix translation, and Refresh
 * then re-transforms every shape and rebuilds the padded AABB from the enabled ones. Position,
 * rotation and scale setters write through to the matrix at once, but shape points and the AABB
 * change only on the next Refresh. Category, mask, sensor mask and an optional callback filter
 * contacts, and CollisionPairMap delivers contact events through the Report methods.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RALNELIO {
	public class Body : ArrayCacheItem {
		private bool isStatic = false;
		private bool isSensor = false;
		private bool hasSpeedXLimit = false;
		private float speedXLimit = 0f;
		private bool hasSpeedYLimit = false;
		private float speedYLimit = 0f;
		private bool hasXLimit = false;
		private float minLimitX = 0f;
		private float maxLimitX = 0f;
		private bool hasYLimit = false;
		private float minLimitY = 0f;
		private float maxLimitY = 0f;
		private bool useCCD = false;
		private Vector2 force = Vector2.zero;
		/// <summary>
		/// Only stored and returned here; Setup sets it to 1.
		/// </summary>
		private float gravityScale;
		/// <summary>
		/// Coefficient of drag on vertical speed in ApplyForce, proportional to the square of that
		/// speed; 0 turns it off.
		/// </summary>
		private float gravityDragCoeff = 0f;
		/// <summary>
		/// Per-step velocity damping used in ApplyForce; 0 turns it off.
		/// </summary>
		private float linearDamping = 0f;
		private List<Shape> shapes = null;
		/// <summary>
		/// Mirrors shapes.Count, and every loop over shapes is bounded by it, so each add or remove
		/// path updates it.
		/// </summary>
		private int numShapes = 0;
		/// <summary>
		/// Bounds of the enabled shapes' transformed points and radii, padded by one step of
		/// motion; rebuilt only by Refresh.
		/// </summary>
		private AABB aabb = null;
		/// <summary>
		/// Equal to the game's PhysicsGroup values so they can be used directly as category values.
		/// </summary>
		public const int BODY_CATEGORY_PLAYER = (int)Game.PhysicsGroup.PLAYER, BODY_CATEGORY_ENEMY = (int)Game.PhysicsGroup.ENEMY;
		/// <summary>
		/// Bit or bits naming what this body is, compared against other bodies' masks.
		/// </summary>
		private int category;
		/// <summary>
		/// Bits of the categories this body collides with.
		/// </summary>
		private int mask;
		private int sensorMask = 0;
		private bool isEnabled = false;

		private Vector2 position = Vector2.zero;
		private Vector2 scale;
		private float rotation = 0f;
		private Vector2 velocity = Vector2.zero;
		/// <summary>
		/// Built from position, rotation and scale and kept in step by every setter; Transform and
		/// TransformBound read it.
		/// </summary>
		private Matrix3x3 transformation;
		private float mass;
		/// <summary>
		/// Zero when mass is zero, so such a body gains nothing from forces in ApplyForce or from
		/// contact impulses.
		/// </summary>
		private float invMass;
		private float friction;

		private object userData = null;
		private CollisionNotifyDelegate collisionNotifyCallback = null;
		private CollisionEndNotifyDelegate collisionEndNotifyCallback = null;
		private ShouldCollideDelegate shouldCollideCheck = null;

		/// <summary>
		/// Handles into the broadphase tree and the world list, stored so the body can be found and
		/// unlinked from both without a search.
		/// </summary>
		private AABBTreeNode<Body> treeNode = null;
		private LinkedListCacheNode<Body> worldListNode = null;

		/// <summary>
		/// Allocates the shape list and AABB once for the pooled lifetime; Reset here clears only
		/// references, so Setup must still run before use.
		/// </summary>
		public Body() {
			shapes = new List<Shape>();
			aabb = new AABB();
			Reset();
		}

		/// <summary>
		/// Clears every reference so a pooled body keeps no callbacks, user data or shapes from its
		/// last use. Physical fields and numShapes stay as they were until Setup.
		/// </summary>
		public override void Reset() {
			base.Reset();
			userData = null;
			collisionNotifyCallback = null;
			collisionEndNotifyCallback = null;
			shouldCollideCheck = null;
			treeNode = null;
			worldListNode = null;
			shapes.Clear();
		}

		/// <summary>
		/// Restores physical defaults: static, enabled, zero mass, friction 0.2, unit scale and an
		/// identity matrix at the origin. It zeroes numShapes without touching the list, so it must
		/// follow Reset or run while the list is empty.
		/// </summary>
		public void Setup() {
			// by default enable physics processing
			isStatic = true;
			isSensor = false;
			isEnabled = true;
			gravityScale = 1f;
			gravityDragCoeff = 0f;
			linearDamping = 0f;
			numShapes = 0;
			// Category bit 0 and mask value 1 are the same bit, so two bodies left at defaults
			// match each other's masks.
			category = 1 << 0;
			mask = 1;
			sensorMask = 0;
			// body is setup at zero position and zero rotation scale of (1, 1)
			mass = 0f;
			invMass = 0f;
			friction = 0.2f;
			hasSpeedXLimit = false;
			hasSpeedYLimit = false;
			hasXLimit = false;
			hasYLimit = false;
			useCCD = false;
			position = Vector2.zero;
			scale = Vector2.one;
			rotation = 0f;
			aabb.Set(Vector2.zero);
			transformation = Matrix3x3.identity;
			velocity = Vector2.zero;
			force = Vector2.zero;
		}

		public Vector2 Transform(Vector2 point) {
			return transformation.MultiplyPoint(point);
		}

		public void TransformBound(ref Vector2 min, ref Vector2 max) {
			transformation.TransformBound(ref min, ref max);
		}

		public void SetStatic(bool value) {
			isStatic = value;
		}

		public bool IsStatic() {
			return isStatic;
		}

		public void SetSensor(bool value) {
			isSensor = value;
		}

		public bool IsSensor() {
			return isSensor;
		}

		/// <summary>
		/// Acts only on a real change, and zeroes force and velocity so a body that is turned back
		/// on starts at rest.
		/// </summary>
		public void SetEnabled(bool value) {
			if (isEnabled != value) {
				isEnabled = value;
				SetForce(Vector2.zero);
				SetVelocity(Vector2.zero);
			}
		}

		public bool IsEnabled() {
			return isEnabled;
		}

		public void SetTreeNode(AABBTreeNode<Body> node) {
			treeNode = node;
		}

		public AABBTreeNode<Body> GetTreeNode() {
			return treeNode;
		}

		public void SetWorldListNode(LinkedListCacheNode<Body> node) {
			worldListNode = node;
		}

		public LinkedListCacheNode<Body> GetWorldListNode() {
			return worldListNode;
		}

		/// <summary>
		/// Stores accel times mass, which ApplyForce multiplies by invMass again: mass 2, accel (0,
		/// -10) gives force (0, -20), and each step adds -20 * dt * 0.5 = -10 * dt to vy. With mass
		/// 0 the force is zero.
		/// </summary>
		public void SetAccel(Vector2 accel) {
			SetForce(accel * mass);
		}

		public void SetForce(Vector2 force) {
			this.force = force;
		}

		public void AddForce(Vector2 force) {
			this.force += force;
		}

		public void ClearForce() {
			force = Vector2.zero;
		}

		/// <summary>
		/// Runs in a fixed order: force into velocity, vertical drag, damping, then per-axis speed
		/// clamps. The force is not cleared here and keeps acting until SetForce or ClearForce.
		/// </summary>
		public void ApplyForce(float dt) {
			velocity += force * dt * invMass;
      // The drag term shrinks vy toward zero and is clamped at zero so it never flips the sign.
      // With vy -10, coefficient 0.1, dt 1/30 and invMass 1, acc is 100 * 0.1 / 30 ≈ 0.33 and vy
      // becomes about -9.67.
      if (gravityDragCoeff > 0f) {
        float acc = velocity.y * velocity.y * gravityDragCoeff * dt * invMass;
        if (velocity.y < 0f) {
          velocity.y = Mathf.Min(velocity.y + acc, 0f);
        } else {
          velocity.y = Mathf.Max(velocity.y - acc, 0f);
        }
      }
			// Divides by (1 + dt * damping) instead of subtracting, so the factor stays between 0
			// and 1 for any positive values: damping 3 at dt 1/30 scales velocity by 1/1.1 ≈ 0.91.
			if (linearDamping > 0f) {
        velocity *= 1f / (1f + dt * linearDamping);
      }
			// Symmetric clamp on each axis, applied after drag and damping so the limit is what
			// remains at the end of the step.
			if (hasSpeedXLimit) {
				if (velocity.x < -speedXLimit) {
					velocity.x = -speedXLimit;
				} else if (velocity.x > speedXLimit) {
					velocity.x =  speedXLimit;
				}
			}
			if (hasSpeedYLimit) {
				if (velocity.y < -speedYLimit) {
					velocity.y = -speedYLimit;
				} else if (velocity.y > speedYLimit) {
					velocity.y =  speedYLimit;
				}
			}
		}

		public Vector2 GetForce() {
			return force;
		}

		public void SetVelocity(Vector2 velocity) {
			this.velocity = velocity;
		}

		public void SetVelocityX(float vx) {
			velocity.x = vx;
		}

		public void SetVelocityY(float vy) {
			velocity.y = vy;
		}

		public void AddVelocity(Vector2 velocity) {
			this.velocity += velocity;
		}

		/// <summary>
		/// Explicit Euler move, then box clamps on position. The clamp leaves velocity as it is, so
		/// a body pressed against a limit keeps its speed. Only the matrix translation is
		/// rewritten, since rotation and scale do not change here.
		/// </summary>
		public void ApplyVelocity(float dt) {
			position += velocity * dt;
			if (hasXLimit) {
				if (position.x < minLimitX) {
					position.x = minLimitX;
				} else if (position.x > maxLimitX) {
					position.x = maxLimitX;
				}
			}
			if (hasYLimit) {
				if (position.y < minLimitY) {
					position.y = minLimitY;
				} else if (position.y > maxLimitY) {
					position.y = maxLimitY;
				}
			}
			// update transformation
			transformation.SetT(position);
		}

		public void SetSpeedLimitX(float speed) {
			hasSpeedXLimit = true;
			speedXLimit = speed;
		}

		public void UnsetSpeedLimitX() {
			hasSpeedXLimit = false;
		}

		public void SetSpeedLimitY(float speed) {
			hasSpeedYLimit = true;
			speedYLimit = speed;
		}
		
		public void UnsetSpeedLimitY() {
			hasSpeedYLimit = false;
		}

		/// <summary>
		/// The box clamp in ApplyVelocity tests the min first and then the max.
		/// </summary>
		public void SetLimitX(float minX, float maxX) {
			hasXLimit = true;
			minLimitX = minX;
			maxLimitX = maxX;
		}

		public void UnsetLimitX() {
			hasXLimit = false;
		}

		public void SetLimitY(float minY, float maxY) {
			hasYLimit = true;
			minLimitY = minY;
			maxLimitY = maxY;
		}

		public void UnsetLimitY() {
			hasYLimit = false;
		}

		public void SetUseCCD(bool value) {
			useCCD = value;
		}

		public bool UseCCD() {
			return useCCD;
		}

		public Vector2 GetVelocity() {
			return velocity;
		}

		/// <summary>
		/// Updates the matrix translation right away; shape points and the AABB wait for Refresh.
		/// </summary>
		public void SetPosition(Vector2 position) {
			this.position = position;
			transformation.SetT(position);
		}

		public void Translate(Vector2 translation) {
			position += translation;
			transformation.SetT(position);
		}

		/// <summary>
		/// Uniform scale on both axes; the rotation-scale part of the matrix is rebuilt with the
		/// current rotation.
		/// </summary>
		public void SetScale(float scale) {
			this.scale = Vector2.one * scale;
			transformation.SetRS(rotation, this.scale);
		}

		public void SetScale(Vector2 scale) {
			this.scale = scale;
			transformation.SetRS(rotation, scale);
		}

		public void SetRotation(float rotation) {
			this.rotation = rotation;
			transformation.SetRS(rotation, scale);
		}

		public Vector2 GetPosition() {
			return position;
		}

		public void SetCollisionNotifyCallback(CollisionNotifyDelegate callback) {
			collisionNotifyCallback = callback;
		}

		public void SetCollisionEndNotifyCallback(CollisionEndNotifyDelegate callback) {
			collisionEndNotifyCallback = callback;
		}

		public void SetShouldCollideCheck(ShouldCollideDelegate check) {
			shouldCollideCheck = check;
		}

		/// <summary>
		/// Only this body's own callback is consulted; a missing callback means collide.
		/// </summary>
		public bool ShouldCollide(Body other) {
			// by default all bodies will check collision
			if (shouldCollideCheck != null) {
				if (!shouldCollideCheck(other)) {
					return false;
				}
			}
			return true;
		}

		public int GetCategory() {
			return category;
		}

		public void SetCategory(int value) {
			category = value;
		}
		public void SetCategory(uint value) { category = (int)value; }

		/// <summary>
		/// Replaces the whole category with one bit: id 3 gives 8.
		/// </summary>
		public void SetCategoryId(int id) {
			category = 1 << id;
		}

		public int GetSensorMask() {
			return sensorMask;
		}

		/// <summary>
		/// Sensor bits are combined with OR and removed with AND-NOT, so adding the same bit twice
		/// has no further effect.
		/// </summary>
		public void AddSensorMask(int value) {
			sensorMask |= value;
		}

		public void RemoveSensorMask(int value) {
			sensorMask &= ~value;
		}

		public void ClearSensorMask() {
			sensorMask = 0;
		}

		public int GetMask() {
			return mask;
		}

		public void SetMask(int value) {
			mask = value;
		}
		public void SetMask(uint value) { mask = (int)value; }

		public void AddMask(int value) {
			mask |= value;
		}

		public void RemoveMask(int value) {
			mask &= ~value;
		}

		/// <summary>
		/// Adds one bit and keeps the others, unlike SetCategoryId, which replaces all of them.
		/// </summary>
		public void SetMaskId(int id) {
			mask |= 1 << id;
		}

		public void UnsetMaskId(int id) {
			mask &= ~(1 << id);
		}

		public void SetGravityScale(float scale) {
			gravityScale = scale;
		}

		public float GetGravityScale() {
			return gravityScale;
		}

    public void SetGravityDragCoeff(float coeff) {
      gravityDragCoeff = coeff;
    }

    public float GetGravityDragCoeff() {
      return gravityDragCoeff;
    }

		public void SetLinearDamping(float damping) {
      linearDamping = damping;
    }

    public float GetLinearDamping() {
      return linearDamping;
    }

		public void SetUserData(object userData) {
			this.userData = userData;
		}

		public object GetUserData() {
			return userData;
		}

		/// <summary>
		/// Builds a CollisionInfo only when a callback is set. existingTime is how long
		/// CollisionPairMap has seen this pair touching, grown by one time step per EndCheck.
		/// </summary>
		public void ReportCollision(Body other, Shape shape, Vector2 normal, Vector2 hitOffset, float existingTime) {
			if (collisionNotifyCallback != null) {
				CollisionInfo info;
				info = new CollisionInfo();
				info.other = other;
				info.shape = shape;
				info.normal = normal;
				info.hitOffset = hitOffset;
				info.existingTime = existingTime;
				collisionNotifyCallback(info);
			}
		}

		public void ReportCollisionEnd(Body other) {
			if (collisionEndNotifyCallback != null) {
				collisionEndNotifyCallback(other);
			}
		}

		/// <summary>
		/// Re-transforms every shape's points, seeds the AABB from the first enabled shape and
		/// unions the rest, each with its radius. With no enabled shape the box collapses to the
		/// origin. It then pads by the distance covered in one TIME_STEP: speed 6 pads by 6 / 30 =
		/// 0.2.
		/// </summary>
		public void Refresh() {
			for (int i = 0; i < numShapes; i++) {
				shapes[i].RefreshTransformPoints();
			}
			int j;
			// Empty loop body: it only advances j to the first enabled shape, or to numShapes when
			// there is none.
			for (j = 0; j < numShapes && !shapes[j].IsEnabled(); j++);
			if (j >= numShapes) {
				aabb.Set(Vector2.zero, Vector2.zero);
			} else {
				int numPoints = shapes[j].GetNumPoints();
				aabb.Set(shapes[j].GetTransformPoints(), numPoints, shapes[j].GetRadius());
				for (int i = j + 1; i < numShapes; i++) {
					if (shapes[i].IsEnabled()) {
						numPoints = shapes[i].GetNumPoints();
						aabb.Union(shapes[i].GetTransformPoints(), numPoints, shapes[i].GetRadius());
					}
				}
			}
			// expand aabb based on velocity and time step
			aabb.ExpandBound(velocity.magnitude * Constants.TIME_STEP);
		}

		/// <summary>
		/// The id is not range-checked, and the AABB reflects the change only after the next
		/// Refresh.
		/// </summary>
		public void SetShapeEnabled(int id, bool value) {
			shapes[id].SetEnabled(value);
		}

		public void SetAllShapeEnabled(bool value) {
			for (int i = 0; i < numShapes; i++) {
				shapes[i].SetEnabled(value);
			}
		}

		public void UpdateShapeBox(int id, Vector2 min, Vector2 max) {
			shapes[id].UpdateBox(min, max);
		}

		/// <summary>
		/// SetBody comes before RefreshTransformPoints so the points are computed with this body's
		/// transformation.
		/// </summary>
		public void AddShape(Shape shape) {
			shape.SetBody(this);
			shape.RefreshTransformPoints();
			shapes.Add(shape);
			numShapes = shapes.Count;
		}

		public void AddShapes(List<Shape> shapeList) {
			// This local numShapes shadows the field and holds the input count; the field is set
			// after the loop.
			for (int numShapes = shapeList.Count, i = 0; i < numShapes; i++) {
				Shape shape = shapeList[i];
				shape.SetBody(this);
				shape.RefreshTransformPoints();
				shapes.Add(shape);
			}
			numShapes = shapes.Count;
		}

		/// <summary>
		/// An out-of-range id returns null and changes nothing. A removed shape is detached and its
		/// points are refreshed without a body.
		/// </summary>
		public Shape RemoveShapeAt(int id) {
			if (id >= 0 && id < numShapes) {
				Shape shape = shapes[id];
				shape.SetBody(null);
				shape.RefreshTransformPoints();
				shapes.RemoveAt(id);
				numShapes--;
				return shape;
			}
			return null;
		}

		public void RemoveShape(Shape shape) {
			shape.SetBody(null);
			shape.RefreshTransformPoints();
			shapes.Remove(shape);
			numShapes = shapes.Count;
		}

		public int GetNumShapes() {
			return numShapes;
		}

		/// <summary>
		/// Returns the live list; changing it directly leaves numShapes out of step.
		/// </summary>
		public List<Shape> GetShapes() {
			return shapes;
		}

		public Shape GetShape(int id) {
			if (id < 0 || id >= numShapes) {
				return null;
			}
			return shapes[id];
		}

		public AABB GetAABB() {
			return aabb;
		}

		/// <summary>
		/// Mass 0 is treated as immovable: invMass becomes 0 rather than infinite.
		/// </summary>
		public void SetMass(float mass) {
			this.mass = mass;
			if (mass == 0f) {
				invMass = 0f;
			} else {
				invMass = 1f / mass;
			}
		}

		public float GetMass() {
			return mass;
		}

		public float GetInvMass() {
			return invMass;
		}

		public void SetFriction(float friction) {
			this.friction = friction;
		}

		public float GetFriction() {
			return friction;
		}

		public void Init(Vector2 position) {
			this.position = position;
			transformation.SetT(position);
		}

		/// <summary>
		/// Sets position, rotation and scale together and writes both parts of the matrix.
		/// </summary>
		public void Init(Vector2 position, float rotation, Vector2 scale) {
			this.position = position;
			this.rotation = rotation;
			this.scale = scale;
			transformation.SetT(position);
			transformation.SetRS(rotation, scale);
		}

		public bool CollideRect(Vector2 min, Vector2 max) {
			for (int i = 0; i < numShapes; i++) {
				if (!shapes[i].IsEnabled()) continue;
				if (shapes[i].CollideRect(min, max)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the earliest non-negative hit time over every shape of other, enabled or not,
		/// against this body's enabled shapes, or -1 when nothing hits.
		/// </summary>
		public float CollideMovingBody(Body other, float t) {
			float minT = -1f;
			for (int numShapes = other.GetNumShapes(), i = 0; i < numShapes; i++) {
				float shapeT = CollideMovingShape(other.GetShape(i), other.GetVelocity(), t);
				if (shapeT >= 0f) {
					if (minT < 0f || shapeT < minT) {
						minT = shapeT;
					}
				}
			}
			return minT;
		}

		public float CollideMovingShape(Shape shape, Vector2 velocity, float t) {
			float minT = -1f;
			int numPoints = shape.GetNumPoints();
			Vector2[] points = shape.GetTransformPoints();
			for (int i = 0; i < numShapes; i++) {
				if (!shapes[i].IsEnabled()) continue;
				// Motion is made relative to this body: a shape moving at (3, 0) against this body
				// at (1, 0) is tested with (2, 0).
				float shapeT = shapes[i].CollideMovingPoly(points, numPoints, velocity - this.velocity, t);
				if (shapeT >= 0f) {
					if (minT < 0f || shapeT < minT) {
						minT = shapeT;
					}
				}
			}
			return minT;
		}

		/// <summary>
		/// Same earliest-hit search as CollideMovingShape, for an axis-aligned box given by min and
		/// max.
		/// </summary>
		public float CollideMovingRect(Vector2 min, Vector2 max, Vector2 velocity, float t) {
			float minT = -1f;
			for (int i = 0; i < numShapes; i++) {
				if (!shapes[i].IsEnabled()) continue;
				float shapeT = shapes[i].CollideMovingRect(min, max, velocity - this.velocity, t);
				if (shapeT >= 0f) {
					if (minT < 0f || shapeT < minT) {
						minT = shapeT;
					}
				}
			}
			return minT;
		}

		public bool CollideCircle(Vector2 center, float radius) {
			for (int i = 0; i < numShapes; i++) {
				if (shapes[i].IsEnabled() == false) continue;
				if (shapes[i].CollideCircle(center, radius)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Draws gray when the body or the shape is off, otherwise blue for static and green for
		/// dynamic. One-way shapes get an extra half-tint line beside their first edge.
		/// </summary>
		public void DrawDebug() {
			for (int i = 0; i < numShapes; i++) {
				Shape shape = shapes[i];
				Color color =  isEnabled && shape.IsEnabled() ? (isStatic ? Color.blue : Color.green) : Color.gray;
				int numPoints = shape.GetNumPoints();
				Vector2[] points = shape.GetTransformPoints();
				DebugExtension.DrawPolygon2D(points, numPoints, color, shape.GetRadius());
				if (shape.IsOneWay()) {
					// Left perpendicular of the edge from points[0] to points[1]: an edge along
					// (1, 0) gives (0, 1), and the extra line is drawn 0.1 to that side.
					Vector2 normal = new Vector2(points[0].y - points[1].y, points[1].x - points[0].x).normalized;
					Debug.DrawLine(points[0] + normal * 0.1f, points[1] + normal * 0.1f, color * 0.5f);
				}
			}
		}
	}
}
