/*
 * Tints a shield sprite every frame between the two colors given to Setup, using the public
 * colorRatio (0 gives the first color, 1 the second), and fires its End animation on request.
 */
using UnityEngine;

public class PlayerShield : MonoBehaviour
{
    // Member Variables
    private Color color;
	private Color color2;
	[HideInInspector]
	public float colorRatio;
    private Material material;
    private Animator animator;

	// Member Functions
	private void Awake()
	{
		// Renderer.material gives this sprite its own material instance, so the tint does not
		// reach other renderers.
		material = GetComponent<SpriteRenderer>().material;
		animator = GetComponent<Animator>();
	}

	public void Setup(Color color, Color color2)
	{
		this.color = color;
		this.color2 = color2;
		colorRatio = 0.0f;
	}

    private void Update()
    {
		material.color = Color.Lerp(color, color2, colorRatio);
    }

	public void End()
	{
        animator.SetTrigger("End");
	}
}
