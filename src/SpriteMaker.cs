/*
 * Steps through every clip, posing displayObject at evenly spaced times and having the capture
 * renderer grab each pose into consecutive cells, then exports the sheet after the last clip.
 * Update alternates between a delay countdown that samples and grabs and a following frame that
 * advances the pose through Next.
 */
using System.IO;
using UnityEngine;

public class SpriteMaker : MonoBehaviour
{
	public SpriteCaptureRenderer spriteRenderer;

	public int startFrame;

	private const int sampleDelayFrame = 3;

	private float frameCount;
    public int numFrames = 8;

	public AnimationClip[] clips;

	public GameObject displayObject;

	private float animationLength;

	private bool needSample;

	private int delayFrame;

	public bool hasEndCap = true;

	public int endFrame = -1;

	public string textureName;

	public string outputPath;

	private int frameId;

	private int curAnimation;

	private int numAnimations;

	private void Awake()
	{
		this.numAnimations = this.clips.Length;
	}

	private void Start()
	{
		this.frameId = 0;
		this.needSample = false;
		// A delay of 1 makes the first pose sample on the first Update.
		this.delayFrame = 1;
		this.Begin();
	}

	private void Next()
	{
		this.delayFrame = sampleDelayFrame;
		this.frameCount += 1f;
		if (this.frameCount >= (float)this.numFrames)
		{
			this.curAnimation++;
			if (this.curAnimation < this.numAnimations)
			{
				this.frameCount = 0f;
			}
			else
			{
				this.spriteRenderer.Export(Path.Combine(Application.dataPath, this.outputPath), this.textureName);
				// A zero delay with no pending sample leaves Update idle, so the export happens
				// once.
				this.delayFrame = 0;
			}
		}
	}

	private void Begin()
	{
		this.curAnimation = 0;
		this.frameCount = 0f;
	}

	private void Update()
	{
		if (this.needSample)
		{
			this.needSample = false;
			this.Next();
		}
		else if (this.delayFrame > 0)
		{
			this.delayFrame--;
			if (this.delayFrame <= 0)
			{
				// With hasEndCap the last pose falls exactly on the end frame. Example: 8 frames,
				// startFrame 0, a 1 second clip at 30 fps and endFrame -1 give an end frame of 30.
				// Frame 7 then samples at 1.0 s, or at 0.875 s without the end cap.
				float fraction = this.frameCount / ((float)(this.hasEndCap ? (this.numFrames - 1) : this.numFrames));
                AnimationClip animationClip = this.clips[this.curAnimation];
                float length = animationClip.length;
                float frameRate = animationClip.frameRate;
                int clipEndFrame = Mathf.RoundToInt(length * frameRate);
                float time = (float)this.startFrame + ((float)((this.endFrame == -1) ? clipEndFrame : this.endFrame) - (float)this.startFrame) * fraction;
                time /= frameRate;
                animationClip.SampleAnimation(this.displayObject, time);
				this.spriteRenderer.Grab(this.frameId);
				// frameId keeps counting across clips, so clip k fills the cells from k *
				// numFrames onward.
				this.frameId++;
				this.needSample = true;
			}
		}
	}
}
