using UnityEngine;

namespace RALNELIO
{
	public static class Utility
	{
		// Utility function to rotate left
		public static void RotateLeft (Vector2[] a, int n, int p)
		{
			int i = 0;
			int j, k;
			int count = 0;

			while (count != n) {
				Vector2 temp = a [i];
				j = i;
				k = i + p;

				while (k != i) {
					a [j] = a [k];

					j = k;

					k = (k + p < n) ? k + p : k + p - n;

					++count;
				}

				a [j] = temp;
				++count;
				++i;
			}
		}

		// Utility function to rotate right
		public static void RotateRight (Vector2[] a, int n, int p)
		{
			int i = 0;
			int j, k;
			int count = 0;

			while (count != n) {
				Vector2 temp = a [i];
				j = i;
				k = (i >= p) ? i - p : i + n - p;

				while (k != i) {
					a [j] = a [k];

					j = k;

					k = (k >= p) ? k - p : k + n - p;

					++count;
				}

				a [j] = temp;
				++count;
				++i;
			}
		}

		public static int GetMinkowskiDifference (Vector2[] p0, int n0, Vector2[] p1, int n1, Vector2[] res)
		{
			// A single-point operand just translates the other polygon. The loop runs to n0 so
			// that its closing vertex is copied too.
			if (n1 == 1) {
				Vector2 P1 = p1 [0];
				for (int i = 0; i <= n0; ++i) {
					res [i] = p0 [i] - P1;
				}

				return n0;
			}

			if (n0 == 1) {
				Vector2 P0 = p0 [0];
				for (int i = 0; i <= n1; ++i) {
					res [i] = P0 - p1 [i];
				}

				return n1;
			}

			int p = 0;

			// min-x and min-y point of p0

			int minP0 = 0;
			for (int i = 1; i < n0; ++i) {
				if (p0 [i].y < p0 [minP0].y || p0 [i].y == p0 [minP0].y && p0 [i].x < p0 [minP0].x) {
					minP0 = i;
				}
			}

			// max-x and max-y point of p1
			int maxP1 = 0;
			for (int i = 1; i < n1; ++i) {
				if (p1 [i].y > p1 [maxP1].y || p1 [i].y == p1 [maxP1].y && p1 [i].x > p1 [maxP1].x) {
					maxP1 = i;
				}
			}

			// The lowest (then leftmost) vertex of p0 minus the highest (then rightmost) vertex of
			// p1 is itself a vertex of the difference, so the merge can start there.
			Vector2 P = p0 [minP0] - p1 [maxP1];
			res [p++] = P;

			int currIndex0 = minP0;
			int currIndex1 = maxP1;

			int nextIndex0 = currIndex0 == n0 - 1 ? 0 : currIndex0 + 1;
			int nextIndex1 = currIndex1 == n1 - 1 ? 0 : currIndex1 + 1;

			int turn = -1;

			while (true) {
				Vector2 E0 = p0 [nextIndex0] - p0 [currIndex0];
				// Negated p1 edge, because p1 is subtracted.
				Vector2 E1 = -p1 [nextIndex1] + p1 [currIndex1];

				float z = E0.x * E1.y - E0.y * E1.x;

				// Near-parallel edges alternate between the two polygons so neither sequence
				// stalls. On the first step the sign of z decides.
				if (Mathf.Abs (z) < Constants.EPSILON) {
					if (turn >= 0) {
						turn = 1 - turn;
					} else {
						if (z > 0) {
							turn = 0;
						} else {
							turn = 1;
						}
					}
				} else if (z > 0) {
					turn = 0;
				} else {
					turn = 1;
				}

				if (turn == 0) {
					P += E0;
					res [p++] = P;

					// Once p0 has wrapped back to its start, the remaining p1 edges finish the
					// outline.
					if (nextIndex0 == minP0) {
						while (true) {
							E1 = -p1 [nextIndex1] + p1 [currIndex1];

							if (nextIndex1 == maxP1) {
								break;
							}

							P += E1;
							res [p++] = P;

							currIndex1 = nextIndex1;
							nextIndex1 = nextIndex1 == n1 - 1 ? 0 : nextIndex1 + 1;
						}
						break;
					}

					currIndex0 = nextIndex0;
					nextIndex0 = nextIndex0 == n0 - 1 ? 0 : nextIndex0 + 1;
				} else {
					P += E1;
					res [p++] = P;

					if (nextIndex1 == maxP1) {
						while (true) {
							E0 = p0 [nextIndex0] - p0 [currIndex0];

							if (nextIndex0 == minP0) {
								break;
							}

							P += E0;
							res [p++] = P;

							currIndex0 = nextIndex0;
							nextIndex0 = nextIndex0 == n0 - 1 ? 0 : nextIndex0 + 1;
						}
						break;
					}

					currIndex1 = nextIndex1;
					nextIndex1 = nextIndex1 == n1 - 1 ? 0 : nextIndex1 + 1;
				}
			}

			// Closes the outline so that callers can read edge i as res[i] to res[i + 1].
			res [p] = res [0];

			return p;
		}

		public static Vector2 GetPolygonEdgeVector (Vector2[] points, int numPoints, int edgeIndex)
		{
			Vector2 a = points [edgeIndex];
			Vector2 b = points [edgeIndex + 1];

			return b - a;
		}

		public static Vector2 GetPolygonEdgeDirection (Vector2[] points, int numPoints, int edgeIndex)
		{
			Vector2 a = points [edgeIndex];
			Vector2 b = points [edgeIndex + 1];

			return (b - a).normalized;
		}

		/// <summary>
		/// Right-hand perpendicular of the edge, unit length.
		/// </summary>
		public static Vector2 GetPolygonEdgeNormal (Vector2[] points, int numPoints, int edgeIndex)
		{
			Vector2 a = points [edgeIndex];
			Vector2 b = points [edgeIndex + 1];

			Vector2 d = b - a;
			return new Vector2 (d.y, -d.x).normalized;
		}

		public static Vector2 GetPolygonVertexNormal (Vector2[] points, int numPoints, int vertexIndex)
		{
			// For a segment, the closing point makes this points[v] - points[other], which points
			// away from the other end.
			if (numPoints == 2) {
				return GetPolygonEdgeDirection (points, numPoints, 1 - vertexIndex);
			}

			Vector2 p0 = points [vertexIndex];
			Vector2 p1 = points [vertexIndex > 0 ? vertexIndex - 1 : numPoints - 1];
			Vector2 p2 = points [vertexIndex + 1];

			Vector2 d0 = (p0 - p2).normalized;
			Vector2 d1 = (p0 - p1).normalized;

			return (d0 + d1).normalized;
		}

		/// <summary>
		/// Finds the minimum dot product with dir. All points within EPSILON of it count as ties,
		/// spanning id1..id2. Past 10 units from the origin the tolerance is a millionth of the
		/// point's largest coordinate instead, 8 to 16 float steps there, so that the two ends of
		/// an edge along dir still tie far out.
		/// </summary>
		public static float GetSupportingPointIndex (Vector2[] points, int numPoints, Vector2 dir, out int id1, out int id2)
		{
			float d = Vector2.Dot (points [0], dir);

			id1 = id2 = 0;
			for (int i = 1; i < numPoints; ++i) {
				float d1 = Vector2.Dot (points [i], dir);
				float e = Mathf.Max (Constants.EPSILON, Mathf.Max (Mathf.Abs (points [i].x), Mathf.Abs (points [i].y)) * 1e-6f);
				if (d1 < d - e) {
					d = d1;
					id1 = id2 = i;
				} else if (d1 < d + e) {
					id2 = i;
				}
			}

			// A tie run covering both index 0 and the last index wraps around, so it is reported
			// as last-to-first. For a segment, the side of dir picks the order.
			if (id1 == 0 && id2 == numPoints - 1) {
				if (numPoints > 2) {
					id1 = numPoints - 1;
					id2 = 0;
				} else {
					Vector2 ev = points [1] - points [0];
					float cn = dir.x * ev.y - dir.y * ev.x;
					if (cn > 0) {
						id1 = 1;
						id2 = 0;
					}
				}
			}

			return d;
		}

		/// <summary>
		/// Walks in direction dir while the edge's line value for p0 is positive. It returns false
		/// after a full loop, when no edge qualifies.
		/// </summary>
		private static bool FindNextVisiblePolygonEdge (Vector2[] points, int numPoints, Vector2 p0, ref int id, int dir)
		{
			int start = id;

			Vector2 A = points [id];
			Vector2 B = points [id + 1];

			// Check the initial edge
			float d0 = (A.y - B.y) * p0.x + (B.x - A.x) * p0.y + (A.x * B.y - A.y * B.x);
			while (d0 > 0) {
				if (dir == 1) {
					if (id == numPoints - 1) {
						id = 0;
					} else {
						id += 1;
					}
					A = B;
					B = points [id + 1];
				} else {
					if (id == 0) {
						id = numPoints - 1;
					} else {
						id -= 1;
					}
					B = A;
					A = points [id];
				}

				if (id == start) {
					return false;
				}
				d0 = (A.y - B.y) * p0.x + (B.x - A.x) * p0.y + (A.x * B.y - A.y * B.x);
			}

			return true;
		}

		private static Vector2 GetClosestPointOnPolygon (Vector2[] points, int numPoints, Vector2 p0, out int id)
		{
			// 1 point polygon, return the point
			if (numPoints == 1) {
				id = 0;

				return points [0];
			}

			// The point counts as inside only if every edge gives a positive line value. The first
			// non-positive edge seeds the walk.
			bool separated = true;
			id = 0;

			// Check the query point is inside the polygon
			for (int i = 0; i < numPoints; ++i) {
				Vector2 A = points [i];
				Vector2 B = points [i + 1];

				float d = (A.y - B.y) * p0.x + (B.x - A.x) * p0.y + (A.x * B.y - A.y * B.x);

				if (d <= 0) {
					id = i;
					separated = false;

					break;
				}
			}

			// If the query point is inside the polygon
			// the closest point is that point itself!
			if (separated) {
				return p0;
			}

			// Query point is outside the polygon

			// The search direction
			int t = 0;

			// Find the visible edge from the query point, O(N)

			for (int i = 0; i < numPoints; ++i) {
				Vector2 A = points [id];
				Vector2 B = points [id + 1];

				Vector2 e = B - A;
				Vector2 d = p0 - A;

				float de = Vector2.Dot (d, e);

				// Vector e goes right, but vector d goes left
				if (de < 0) {
					// If t == 1, mean we already found a visible edge
					// so the result of the query point must lie at A
					if (t == 1) {
						return A;
					}

					if (id == 0) {
						id = numPoints - 1;
					} else {
						id = id - 1;
					}

					if (t == 0) {
						t = -1;
					}
				} else {
					float lee = Vector2.Dot (e, e);

					// The projection of the query point lying AFTER the vector e
					// so the vertex B is the perpendicular point of the query point
					// on this visible edge
					if (de > lee) {
						// if t == -1, mean we turn two edge consecutively
						// so the result lies at B
						if (t == -1) {
							return B;
						}

						if (id == numPoints - 1) {
							id = 0;
						} else {
							id = id + 1;
						}

						if (t == 0) {
							t = 1;
						}
					} else {
						// The calculation below find a new point 'p'
						// which is laid along the edge (A, B)
						float ratio = de / lee;

						Vector2 p = A + ratio * e;

						return p;
					}
				}
			}

			// If query point is in the constraint zone, function go here and it returns the query point itself
			return p0;
		}

		/// <summary>
		/// Same Voronoi walk, but it starts from the cached edge id and moves only in dir, so
		/// successive ray steps reuse it.
		/// </summary>
		private static Vector2 GetClosestPointOnPolygonCache (Vector2[] points, int numPoints, Vector2 p0, ref int id, int dir)
		{
			if (numPoints == 1) {
				return points [0];
			}

			if (!FindNextVisiblePolygonEdge (points, numPoints, p0, ref id, dir)) {
				return p0;
			}

			// Voronoi region search along the polygon edges
			for (int i = 0; i < numPoints; ++i) {
				Vector2 A = points [id];
				Vector2 C = points [id + 1];

				Vector2 e = C - A;

				Vector2 d = p0 - A;

				float de = Vector2.Dot (d, e);

				if (de < 0) {
					if (dir == 1) {
						return A;
					}

					if (id == 0) {
						id = numPoints - 1;
					} else {
						id = id - 1;
					}
				} else {
					float lee = Vector2.Dot (e, e);

					if (de > lee) {
						if (dir == -1) {
							return C;
						}

						if (id == numPoints - 1) {
							id = 0;
						} else {
							id = id + 1;
						}
					} else {
						float t = de / lee;
						return A + t * e;
					}
				}
			}

			return p0;
		}

		public static bool RayCastPolygon (Vector2[] points, int numPoints, float radius, Vector2 p0, Vector2 p1, out float lambda, out Vector2 normal)
		{
			lambda = 0f;
			normal = Vector2.zero;

			// A zero-length edge makes the polygon a single point, which avoids dividing by a zero
			// edge length.
			if (numPoints > 1) {
				for (int i = 0; i < numPoints; ++i) {
					if (Vector2.Distance (points [i], points [i + 1]) < Constants.EPSILON) {
						numPoints = 1;
						break;
					}
				}
			}

			Vector2 startPoint = p0;
			Vector2 direction = p1 - p0;
			
			int id;
			Vector2 closestPoint = GetClosestPointOnPolygon (points, numPoints, startPoint, out id);
			
			Vector2 n = startPoint - closestPoint;
			float d = n.magnitude;
			
			// Query point is inside the polygon
			if (d < radius + Constants.EPSILON) {
				return true;
			}
			
			if (direction.magnitude < Constants.EPSILON) {
				return false;
			}

			n = n / d;

			float cd = n.x * direction.y - n.y * direction.x;
			int dir;
			if (cd > 0) {
				dir = 1;
			} else {
				dir = -1;
			}

			// Conservative advancement, capped at 20 steps; it returns true even when the cap is
			// reached.
			for (int k = 0; k < 20; ++k) {
				normal = n;

				// if (n, d) < 0, the ray runs away this polygon, the result is false
				float rd = Vector2.Dot (n, direction);
				
				if (rd > -Constants.EPSILON) {
					return false;
				}
				
				// rd < 0, so we need to minus here
				lambda = lambda - (d - radius) / rd;
				
				// beyond the query ray
				if (lambda > 1f) {
					return false;
				}

				startPoint = p0 + lambda * direction;

				closestPoint = GetClosestPointOnPolygonCache (points, numPoints, startPoint, ref id, dir);

				n = startPoint - closestPoint;
				d = n.magnitude;
				
				if (d < radius + Constants.EPSILON) {
					break;
				}
				
				n = n / d;
			}

			return true;
		}

		/// <summary>
		/// Parameter of p's projection on the line through p0 and p1, for example p0 (0,0), p1
		/// (4,0), p (1,5) gives 0.25.
		/// </summary>
		public static float GetRelativePositionOnLine (Vector2 p, Vector2 p0, Vector2 p1)
		{
			Vector2 line = p1 - p0;
			Vector2 offset = p - p0;

			return Vector2.Dot (line, offset) / Vector2.Dot (line, line);
		}

		// Expensive function
		public static void GetProjectionPolygon (Vector2 axis, Vector2[] points, int numPoints, out float min, out float max)
		{
			min = Vector2.Dot (axis, points [0]);
			max = min;

			for (int i = 1; i < numPoints; ++i) {
				float p = Vector2.Dot (axis, points [i]);

				if (p < min) {
					min = p;
					// A point can't be both the new min and the new max once min == max has been
					// seeded, so skipping the max test is fine.
					continue;
				}
				if (p > max) {
					max = p;
					continue;
				}
			}
		}

		// Cheap function
		public static void GetProjectionBox (Vector2 axis, Vector2 minB, Vector2 maxB, out float min, out float max)
		{
			// Extract the absolute position
			// ax * min to find the objective
			// ex.
			// ax & ay > 0 assing by ax * minB.x ~ ay * minB.y <=> (min)
			// ax & ay < 0 assing by ax * minB.x ~ ay * minB.y <=> (max)

			if (axis.x >= 0) {
				min = axis.x * minB.x;
				max = axis.x * maxB.x;
			} else {
				min = axis.x * maxB.x;
				max = axis.x * minB.x;
			}

			if (axis.y >= 0) {
				min += axis.y * minB.y;
				max += axis.y * maxB.y;
			} else {
				min += axis.y * maxB.y;
				max += axis.y * minB.y;
			}
		}

		// Debug functions
		public static void DrawPolygon (Vector2[] points, int numPoints, Color color, float radius = 0f)
		{
			for (int i = 0; i < numPoints; ++i) {
				Debug.DrawLine (points [i], points [i + 1], Color.blue);
			}
		}

		/// <summary>
		/// One extra slot for the closing copy of the first point.
		/// </summary>
		public static Vector2[] polyTemp = new Vector2[Constants.MAX_NUM_POLYGON_POINT + 1];
		/// <summary>
		/// Sized for GetMinkowskiDifference: up to 2 * MAX vertices plus the closing copy.
		/// </summary>
		public static Vector2[] polyMD = new Vector2[Constants.MAX_NUM_POLYGON_POINT * 2 + 1];
	}
}
