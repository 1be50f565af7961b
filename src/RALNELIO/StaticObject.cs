/*
 * Turns a scene Transform into world-space collision points. Its position, z rotation and scale
 * form a TRS matrix, the name picks a local outline, and each outline point is stored after
 * passing through the matrix.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RALNELIO {
	public class StaticObject {
		private List<Vector2> origPoints;
		private List<Vector2> points;
		private int numPoints;
		private Matrix3x3 matrix;
		private Vector2 translation;
		private Vector2 scale;
		private Vector2 skew;
		private float rotation;
		private Matrix3x3 transformMatrix;
		public bool isOneWay;
		public float radius;

		public StaticObject(Transform transform) {
			translation = transform.position;
			scale = transform.localScale;
			rotation = transform.eulerAngles.z * Mathf.Deg2Rad;

			transformMatrix = Matrix3x3.TRS(translation, rotation, scale);

			origPoints = new List<Vector2>();

			isOneWay = false;
			// Checked in order, so a name containing both "Box" and "Line" gives a box; box and
			// line keep the field's default radius of 0.
			if (transform.name.Contains("Box")) {
				// CCW
				origPoints.Add(new Vector2(-0.5f, -0.5f));
				origPoints.Add(new Vector2(0.5f, -0.5f));
				origPoints.Add(new Vector2(0.5f, 0.5f));
				origPoints.Add(new Vector2(-0.5f, 0.5f));
			}
			else if (transform.name.Contains("Line")) {
				origPoints.Add(new Vector2(-0.5f, 0f));
				origPoints.Add(new Vector2(0.5f, 0f));
				isOneWay = true;
			}
			else {
				// Any other name gives a single point at the origin with radius 1, and the scale
				// is not applied to that radius.
				origPoints.Add(new Vector2(0f, 0f));
				radius = 1f;
			}

			numPoints = origPoints.Count;

			points = new List<Vector2>();
			for (int i = 0; i < numPoints; i++) {
				points.Add(transformMatrix.MultiplyPoint(origPoints[i]));
			}
		}

		/// <summary>
		/// Returns the stored list itself, not a copy.
		/// </summary>
		public List<Vector2> GetPoints() { return points; }
	}
}
