/*
 * Drives a wave shader on the layer's material: Init sets the amplitude and wave number, and Run
 * advances time to update the wave phase and a pulsing glow multiplier.
 */
using UnityEngine;

// Water moves the right and up/down periodically
// We use a shader to achive this behavior
public class BackgroundWaterLayerProcessor : BackgroundLayerProcessor
{
	float t;

	public float waveAmplitude = .005f;
	public float waveFrequency = 5;
	public float waveLength = .1f;
	public float glowPeriod = 2;

	public override void Init()
	{
		base.Init();

		material.SetFloat ("_Amplitude", waveAmplitude);
		// A wave length of 0.1 gives a wave number of about 62.8.
		material.SetFloat ("_WaveNumber", 2 * Mathf.PI / waveLength);
		material.SetFloat ("_Multiplier", 0);

		t = 0;
	}

	public override void Run(float dt, float moveTarget)
	{
		base.Run (dt, moveTarget);

		t += dt;

		material.SetFloat ("_Phase", t * waveFrequency % (2 * Mathf.PI));

		if(glowPeriod > 0)
		{
			// Rises from 0 to 0.5 and back once per glowPeriod; with a period of 2, t = 1 gives
			// 0.5.
			material.SetFloat ("_Multiplier", Mathf.Sin (t % glowPeriod / glowPeriod * Mathf.PI) * .5f);
		}
	}

	public override void Reset()
	{
		base.Reset();

		t = 0;
	}
}
