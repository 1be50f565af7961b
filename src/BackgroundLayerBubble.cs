/*
 * Spawns bubbles at random spots inside the From–To box at random intervals and slides them all
 * with the camera. Init builds a fixed pool sized for the shortest interval. Run counts time,
 * plays the next pooled bubble once the current interval has passed, and shifts every bubble by
 * the scaled camera movement.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class BackgroundLayerBubble : BackgroundLayerProcessor
{
    public float SpawnOffsetFrom = 0.1f;
    public float SpawnOffsetTo = 1.0f;
    public float AnimTime = 1.1f;
    public Vector2 From;
    public Vector2 To;
    public GameObject BubblePrefab;

    private List<Bubble> bubbles;
    private float counter;
    private float SpawnOffset;
    private int index;
    private float lastMovePos;

    public override void Init()
    {
        bubbles = new List<Bubble>();
        // A non-positive minimum would divide by zero below, so it is replaced by 0.05.
        if (SpawnOffsetFrom <= 0)
        {
            SpawnOffsetFrom = 0.05f;
        }
        // Enough bubbles for every spawn within AnimTime at the shortest interval, plus one:
        // AnimTime 1.0 and SpawnOffsetFrom 0.25 give 5.
        int maxBubbleCount = Mathf.CeilToInt(AnimTime / SpawnOffsetFrom) + 1;
        for(int i = 0; i < maxBubbleCount; i++)
        {
            bubbles.Add(Instantiate(BubblePrefab, transform).GetComponent<Bubble>());
        }
        counter = 0;
        index = 0;
        lastMovePos = 0;
        SpawnOffset = UnityEngine.Random.Range(SpawnOffsetFrom, SpawnOffsetTo);
    }

    public override void Reset()
    {
        base.Reset();
        lastMovePos = 0;
        foreach(Bubble bubble in bubbles)
        {
            bubble.Reset();
        }
    }

    private Vector2 RandomPosition()
    {
        return new Vector2(UnityEngine.Random.Range(From.x, To.x), UnityEngine.Random.Range(From.y, To.y));
    }

    private void SpawnBubble()
    {
        bubbles[index].Play(RandomPosition());
        // Round-robin reuse restarts the oldest bubble once the pool wraps.
        index = (index + 1) % bubbles.Count;
    }

    public override void Run(float dt, float moveTarget)
    {
        counter += dt;
        if (counter > SpawnOffset)
        {
            // Subtracting keeps the overshoot, and at most one bubble spawns per call.
            counter -= SpawnOffset;
            SpawnBubble();
            SpawnOffset = UnityEngine.Random.Range(SpawnOffsetFrom, SpawnOffsetTo);
        }

        float delta = (moveTarget - lastMovePos) * layerInfo.scale;
        lastMovePos = moveTarget;
        foreach (Bubble bubble in bubbles)
        {
            bubble.Move(delta);
        }
    }
}
