/*
 * Grows its sprite from zero to FullScreenScale, holds it, shrinks it back to zero and then
 * destroys its own object, all driven by one timer through a per-frame state machine.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class TeleportVFX : MonoBehaviour {
    public float ScaleUpTime = 2;
    public float ScaleDownTime = 0.3f;
    public float FullScreenScale;

	private float counter;

	private TeleportState state;
	// Use this for initialization
	void Start () {
		counter = 0;
		state = TeleportState.SCALEUP;
	}
	
	// Update is called once per frame
	void Update () {
		float scale;

		// Hold fills whatever remains of one second; defaults give 1 - 2 - 0.3 = -1.3, clamped to
		// 0.
		float holdTime = Mathf.Max(1.0f - ScaleUpTime - ScaleDownTime,0);
		switch (state) {
			case TeleportState.SCALEUP:
				counter += Time.deltaTime;
				// Lerp clamps t, so frame overshoot never exceeds FullScreenScale.
				scale = Mathf.Lerp (0, FullScreenScale, counter / ScaleUpTime);
				transform.localScale = new Vector3 (scale, scale, scale);
				if (counter >= ScaleUpTime) {
					// Carries the overshoot into the next phase instead of dropping it.
					counter = counter - ScaleUpTime;
					state = TeleportState.HOLD;
				}
				break;

			case TeleportState.HOLD:
				counter += Time.deltaTime;
				if (counter >= holdTime) {
					counter -= holdTime;
					state = TeleportState.SCALEDOWN;
					// Starts shrinking this same frame rather than idling one frame.
					goto case TeleportState.SCALEDOWN;
				}
				break;

			case TeleportState.SCALEDOWN:
				counter += Time.deltaTime;
				scale = Mathf.Lerp (FullScreenScale,0, counter / ScaleDownTime);
				transform.localScale = new Vector3 (scale, scale, scale);
				if (counter >= ScaleDownTime) {
					Destroy(gameObject);
				}
				break;
		}
	}
}
