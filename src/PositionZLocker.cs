/*
 * Each LateUpdate, sets this object's z to another transform's z plus an offset, leaving x and y
 * untouched.
 */
using UnityEngine;

public class PositionZLocker : MonoBehaviour
{
	public Transform lockTransform;
	public float offset;
	private Transform cachedTransform;

	private void Awake()
	{
		cachedTransform = transform;
	}

	private void LateUpdate()
	{
		Vector3 pos = cachedTransform.position;
		pos.z = lockTransform.position.z + offset;
		cachedTransform.position = pos;
	}
}
