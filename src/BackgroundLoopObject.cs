/*
 * A background piece that scrolls sideways and can be placed right after another. Its width is
 * LoopSize times the world x scale, and its transform marks its center.
 */
using UnityEngine;

public class BackgroundLoopObject : MonoBehaviour
{
	public float LoopSize;
	SpriteRenderer[] Renderers = null;

	Vector3 initialPos;

	public void Start()
	{
		initialPos = transform.position;
	}

	public void SetMaterial(Material mat)
	{
		if(Renderers == null)
		{
			Renderers = GetComponentsInChildren<SpriteRenderer>();
		}

		foreach(SpriteRenderer Renderer in Renderers)
		{
			Renderer.material = mat;
		}
	}

	public float GetRight()
	{
		return transform.position.x + LoopSize * transform.lossyScale.x / 2;
	}

	public float NextLoop(float NextLoopPos)
	{
		// Puts the left edge at NextLoopPos and returns the right edge for the next piece. With
		// LoopSize 10 and scale 2, NextLoop(100) centers it at 110 and returns 120.
		transform.position = new Vector3(NextLoopPos + LoopSize * transform.lossyScale.x / 2, transform.position.y, transform.position.z);
		return NextLoopPos + LoopSize * transform.lossyScale.x;
	}

	public void Move(float amount)
	{
		transform.position += Vector3.right * amount;
	}

	public void Restart()
	{
		transform.position = initialPos;
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.blue;
		Gizmos.DrawLine (transform.position - (Vector3.right * LoopSize * transform.lossyScale.x / 2),
			transform.position + (Vector3.right * LoopSize * transform.lossyScale.x / 2));
	}
}
