/*
 * Collision geometry for one body: a list of local points plus a radius that rounds them, tagged
 * as circle, box, line, capsule or polygon. Each Setup method fills the points and calls the
 * shared Setup, which also sizes a world-space cache. RefreshTransformPoints moves the points
 * through the attached body into that cache, and the collision tests read only the cache, so it
 * has to be refreshed after the body moves. The tests are separating-axis checks and a
 * Minkowski-difference sweep, each widened by the radius.
 */
using UnityEngine;

namespace RALNELIO {
	public class Shape : ArrayCacheItem {
		public enum ShapeType {
			NONE = 0,
			CIRCLE,
			POLYGON,
			LINE,
			BOX,
			CAPSULE
		}

		/// <summary>
		/// World-space points plus one extra slot repeating the first, so edge i can read i + 1
		/// without wrapping; a box has 4 corners and slot 4 equal to slot 0.
		/// </summary>
		private Vector2[] transformPoints;
		private Vector2[] allocPoints;
		/// <summary>
		/// Either the caller's array (from SetupPoly) or allocPoints; the update methods compare
		/// the two to decide whether to copy first.
		/// </summary>
		private Vector2[] points;
		private int numPoints;
		private Body body;

		private bool isEnabled;
		private bool isSensor;
		private float radius;
		private bool isOneWay;

        public CollisionPairNode ContactListRoot;

        private Shape parent;
        private Shape.ShapeType type;

        public Shape() {
			transformPoints = null;
			allocPoints = null;
			type = ShapeType.NONE;
			Reset();
		}

		public void RefreshTransformPoints() {
			if (body != null) {
				for (int i = 0; i < numPoints; i++)
					transformPoints[i] = body.Transform(points[i]);
			}
			else {
				for (int i = 0; i < numPoints; i++)
					transformPoints[i] = points[i];
			}
			// Fills the spare closing slot that Setup, UpdateBox and UpdatePoints always allocate.
			transformPoints[numPoints] = transformPoints[0];
		}

		/// <summary>
		/// Leaves type, allocPoints and transformPoints in place, so a later Setup can reuse the
		/// buffers.
		/// </summary>
		public override void Reset() {
			base.Reset();
			points = null;
			ContactListRoot = null;
			parent = null;
		}

		public ShapeType GetShapeType() {
			return type;
		}

		public void SetupCircle(Vector2 center, float radius) {
			type = ShapeType.CIRCLE;

			if (allocPoints == null)
				allocPoints = new Vector2[1];
			allocPoints[0] = center;
			
			Setup(allocPoints, 1, radius);
		}

		public void SetupBox(Vector2 min, Vector2 max, float radius = 0f) {
			type = ShapeType.BOX;

			float minX = min.x;
			float minY = min.y;
			float maxX = max.x;
			float maxY = max.y;
			if (allocPoints == null || allocPoints.Length < 4)
				allocPoints = new Vector2[4];
			allocPoints[0] = new Vector2(minX, minY);
			allocPoints[1] = new Vector2(maxX, minY);
			allocPoints[2] = new Vector2(maxX, maxY);
			allocPoints[3] = new Vector2(minX, maxY);

			Setup(allocPoints, 4, radius);
		}

		public void SetupLine(Vector2 min, Vector2 max, bool isOneWay = false) {
			type = ShapeType.LINE;

			if (allocPoints == null || allocPoints.Length < 2)
				allocPoints = new Vector2[2];
			allocPoints[0] = min;
			allocPoints[1] = max;

			Setup(allocPoints, 2, 0f);

			// Must follow Setup, which resets isOneWay to false; it is accepted here because a
			// line has two points and zero radius.
			SetOneWay(isOneWay);
		}

		public void SetupCapsule(Vector2 min, Vector2 max, float radius) {
			type = ShapeType.CAPSULE;

			if (allocPoints == null || allocPoints.Length < 2)
				allocPoints = new Vector2[2];
			allocPoints[0] = min;
			allocPoints[1] = max;

			Setup(allocPoints, 2, radius);
		}

		/// <summary>
		/// Keeps the caller's array without copying; the update methods copy into allocPoints
		/// before their first change, so they never write to it.
		/// </summary>
		public void SetupPoly(Vector2[] points, float radius = 0f) {
			type = ShapeType.POLYGON;
			Setup(points, points.Length, radius);
		}

		private void Setup(Vector2[] points, int numPoints, float radius) {
			this.points = points;
			this.numPoints = numPoints;

			this.radius = radius;

			// The cache needs numPoints + 1 slots: with 4 points a length of 4 is too short, and a
			// new length-5 array is made.
			if (transformPoints == null || transformPoints.Length <= numPoints) {
				transformPoints = new Vector2[numPoints + 1];
			}

			// The shape reads as unattached, and GetTransformPoints returns the local points,
			// until SetBody is called.
			body = null;

			isOneWay = false;
			isSensor = false;
			isEnabled = true;
		}

		/// <summary>
		/// Shifts every point by offset. On the first call after SetupPoly, the shifted copies go
		/// into allocPoints and points is repointed there; later calls shift in place.
		/// transformPoints is unchanged until RefreshTransformPoints runs.
		/// </summary>
		public void UpdatePointWithOffset(Vector2 offset) {
			if (allocPoints != points) {
				if (allocPoints == null || allocPoints.Length < numPoints) {
					allocPoints = new Vector2[numPoints];
				}

				for (int i = 0; i < numPoints; i++) {
					allocPoints[i] = points[i] + offset;
				}

				points = allocPoints;
			}
			else {
				for (int i = 0; i < numPoints; i++) {
					points[i] += offset;
				}
			}
		}

		public void UpdatePointWithOffsets(Vector2[] offsets) {
			if (allocPoints != points) {
				if (allocPoints == null || allocPoints.Length < numPoints) {
					allocPoints = new Vector2[numPoints];
				}

				for (int i = 0; i < numPoints; i++) {
					allocPoints[i] = points[i] + offsets[i];
				}

				points = allocPoints;
			}
			else {
				for (int i = 0; i < numPoints; i++) {
					points[i] += offsets[i];
				}
			}
		}

		/// <summary>
		/// Like the overload above with each offset multiplied by scale, so 0.5 moves each point
		/// halfway; offsets needs at least numPoints entries.
		/// </summary>
		public void UpdatePointWithOffsets(Vector2[] offsets, float scale) {
			if (allocPoints != points) {
				if (allocPoints == null || allocPoints.Length < numPoints) {
					allocPoints = new Vector2[numPoints];
				}

				for (int i = 0; i < numPoints; i++) {
					allocPoints[i] = points[i] + offsets[i] * scale;
				}

				points = allocPoints;
			}
			else {
				for (int i = 0; i < numPoints; i++) {
					points[i] += offsets[i] * scale;
				}
			}
		}

		/// <summary>
		/// Rewrites the points as an axis-aligned box but keeps the current type and radius.
		/// </summary>
		public void UpdateBox(Vector2 min, Vector2 max) {
			numPoints = 4;

			// points is always repointed to the shape's own buffer, so a caller's array is never
			// written.
			if (allocPoints == null || allocPoints.Length < numPoints) {
				allocPoints = new Vector2[numPoints];
			}
			points = allocPoints;

			if (transformPoints == null || transformPoints.Length <= numPoints) {
				transformPoints = new Vector2[numPoints + 1];
			}

			float minX = min.x;
			float minY = min.y;
			float maxX = max.x;
			float maxY = max.y;

			points[0] = new Vector2(minX, minY);
			points[1] = new Vector2(maxX, minY);
			points[2] = new Vector2(maxX, maxY);
			points[3] = new Vector2(minX, maxY);
		}

		/// <summary>
		/// newPoints is read, not kept; the transformed points go into the shape's own buffer.
		/// </summary>
		public void UpdatePoints(Vector2[] newPoints, Matrix3x3 transform) {
			numPoints = newPoints.Length;

			if (allocPoints == null || allocPoints.Length < numPoints) {
				allocPoints = new Vector2[numPoints];
			}
			points = allocPoints;

			if (transformPoints == null || transformPoints.Length <= numPoints) {
				transformPoints = new Vector2[numPoints + 1];
			}

			for (int i = 0; i < numPoints; i++) {
				points[i] = transform.MultiplyPoint(newPoints[i]);
			}
		}


		public Shape GetParent() { return parent; }
		public void SetParent(Shape parent) { this.parent = parent; }

		/// <summary>
		/// Ignored unless the shape has two points and no radius, so boxes, polygons and rounded
		/// capsules never become one-way.
		/// </summary>
		public void SetOneWay(bool value) {
			if (numPoints == 2 && radius < Constants.EPSILON) {
				isOneWay = value;
			}
		}

		public bool IsOneWay() { return isOneWay; }

		public void SetSensor(bool value) {
			isSensor = value;
		}

		public bool IsSensor() {
			return isSensor;
		}

		public void SetEnabled(bool value) {
			isEnabled = value;
		}

		public bool IsEnabled() {
			return isEnabled;
		}

		public void SetBody(Body body) {
			this.body = body;
		}

		public Body GetBody() {
			return body;
		}

		public int GetNumPoints() {
			return numPoints;
		}

		public Vector2[] GetPoints() {
			return points;
		}

		/// <summary>
		/// An unattached shape has no transform, so its local points are returned directly.
		/// </summary>
		public Vector2[] GetTransformPoints() {
			if (body == null)
				return points;
			else
				return transformPoints;
		}

		public void SetRadius(float radius) {
			this.radius = radius;
		}

		public float GetRadius() {
			return radius;
		}

		/// <summary>
		/// Builds the Minkowski difference of this shape and poly in the shared Utility.polyMD
		/// array, then casts a ray from the origin along velocity * t against it, widened by
		/// radius. Returns the hit time t * fraction (t = 0.1, fraction 0.5 gives 0.05), or -1 on a
		/// miss.
		/// </summary>
		public float CollideMovingPoly(Vector2[] poly, int numPolyPoints, Vector2 velocity, float t) {
			Vector2[] md = Utility.polyMD;
			int numMDPoints = Utility.GetMinkowskiDifference(transformPoints, numPoints, poly, numPolyPoints, md);
			float fraction;
			Vector2 normal;
			if (Utility.RayCastPolygon(md, numMDPoints, radius, Vector2.zero, velocity * t, out fraction, out normal)) {
				return t * fraction;
			}
			return -1f;
		}

		public float CollideMovingRect(Vector2 min, Vector2 max, Vector2 velocity, float t) {
			Vector2[] v = Utility.polyTemp;
			v[0] = min;
			v[1] = new Vector2(max.x, min.y);
			v[2] = max;
			v[3] = new Vector2(min.x, max.y);

			return CollideMovingPoly(v, 4, velocity, t);
		}

		/// <summary>
		/// Returns false as soon as an axis separates the projections by more than radius +
		/// EPSILON. A polygon on [2, 3] and a box on [0, 1.5] are apart with radius 0.25, since 1.5
		/// &lt; 1.75, but overlap on that axis with radius 0.6.
		/// </summary>
		public bool CollideRect(Vector2 min, Vector2 max) {
			float m1, M1, m2, M2;
			// Polygon edge normals
			for (int i = 0; i < numPoints; i++) {
				Vector2 axis = Utility.GetPolygonEdgeNormal(transformPoints, numPoints, i);
				Utility.GetProjectionPolygon(axis, transformPoints, numPoints, out m1, out M1);
				Utility.GetProjectionBox(axis, min, max, out m2, out M2);
				if (M2 < m1 - radius - Constants.EPSILON || M1 < m2 - radius - Constants.EPSILON) {
					return false;
				}
			}

			// Up
			Utility.GetProjectionPolygon(Vector2.up, transformPoints, numPoints, out m1, out M1);
			m2 = min.y;
			M2 = max.y;
			if (M2 < m1 - radius - Constants.EPSILON || M1 < m2 - radius - Constants.EPSILON) {
				return false;
			}

			// Right
			Utility.GetProjectionPolygon(Vector2.right, transformPoints, numPoints, out m1, out M1);
			m2 = min.x;
			M2 = max.x;
			if (M2 < m1 - radius - Constants.EPSILON || M1 < m2 - radius - Constants.EPSILON) {
				return false;
			}

			// Vertex-to-corner axes for the rounded vertices
			if (radius > Constants.EPSILON) {
				// Only for rounded shapes: extra axes from each vertex to each box corner cover
				// gaps that edge and box axes miss near a rounded vertex.
				for (int i = 0; i < numPoints; i++) {
					for (int c = 0; c < 4; c++) {
						// Bit 0 picks x and bit 1 picks y: c = 0 is (min.x, min.y), 1 is (max.x,
						// min.y), 2 is (min.x, max.y), 3 is max.
						Vector2 corner = new Vector2((c & 1) == 0 ? min.x : max.x, (c & 2) == 0 ? min.y : max.y);
						Vector2 cornerAxis = corner - transformPoints[i];
						// A vertex exactly on a corner touches the box and leaves no direction to
						// normalize.
						if (cornerAxis == Vector2.zero) {
							return true;
						}
						cornerAxis.Normalize();
						Utility.GetProjectionPolygon(cornerAxis, transformPoints, numPoints, out m1, out M1);
						Utility.GetProjectionBox(cornerAxis, min, max, out m2, out M2);
						if (M2 < m1 - radius - Constants.EPSILON || M1 < m2 - radius - Constants.EPSILON) {
							return false;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// The radius parameter is the circle's and hides the field, which is read as this.radius;
		/// both widen every gap test.
		/// </summary>
		public bool CollideCircle(Vector2 center, float radius) {
			// Polygon edge normals
			for (int i = 0; i < numPoints; i++) {
				Vector2 axis = Utility.GetPolygonEdgeNormal(transformPoints, numPoints, i);
				float m1, M1, m2;
				Utility.GetProjectionPolygon(axis, transformPoints, numPoints, out m1, out M1);
				m2 = Vector2.Dot(axis, center);
				if (m2 < m1 - radius - this.radius - Constants.EPSILON || M1 < m2 - radius - this.radius - Constants.EPSILON) {
					return false;
				}
			}

			// Every edge axis overlapped; the last axis runs from the center to the nearest vertex.
			int nearest = -1;
			float nearestSq = float.MaxValue;
			for (int i = 0; i < numPoints; i++) {
				float sq = (transformPoints[i] - center).sqrMagnitude;
				if (sq < nearestSq) {
					nearestSq = sq;
					nearest = i;
				}
			}
			if (nearest < 0) {
				return false;
			}
			Vector2 vertexAxis = transformPoints[nearest] - center;
			// A center exactly on a vertex overlaps and leaves no direction to normalize.
			if (vertexAxis == Vector2.zero) {
				return true;
			}
			vertexAxis.Normalize();
			float vm1, vM1;
			Utility.GetProjectionPolygon(vertexAxis, transformPoints, numPoints, out vm1, out vM1);
			float vm2 = Vector2.Dot(vertexAxis, center);
			return !(vm2 < vm1 - radius - this.radius - Constants.EPSILON || vM1 < vm2 - radius - this.radius - Constants.EPSILON);
		}

		public Vector2 GetEdgeDirection(int edgeIndex) {
			return Utility.GetPolygonEdgeDirection(transformPoints, numPoints, edgeIndex);
		}

		public Vector2 GetEdgeNormal(int edgeIndex) {
			return Utility.GetPolygonEdgeNormal(transformPoints, numPoints, edgeIndex);
		}

		private Vector2 GetVertexNormal(int vertexIndex) {
			return Utility.GetPolygonVertexNormal(transformPoints, numPoints, vertexIndex);
		}
	}
}
