/*
 * Builds an endless strip of background pieces along x from a cyclic list of entries. Each entry
 * is either a visible child object of fixed length, repeated a random number of times, or an
 * invisible gap of random length. Run keeps a window of one current segment and at most one next
 * segment covering the screen, stepping forward or back as the camera moves. It caches the segment
 * left behind, so moving back restores its exact length. It then hides last frame's objects and
 * places or texture-scrolls the ones now in view.
 */
using System;
using UnityEngine;

public class BackgroundLoopLayerProcessor : BackgroundLayerProcessor
{
    private class BaseObject
    {
        public Transform transform;
        public Material material;
        public int minLoopCount;
        public int maxLoopCount;
        public float minLength;
        public float maxLength;

        public float GetLength()
        {
            return UnityEngine.Random.Range(minLength, maxLength);
        }

        public int GetLoopCount()
        {
            // Random.Range with ints excludes the upper bound, so the +1 makes maxLoopCount
            // reachable.
            return UnityEngine.Random.Range(minLoopCount, maxLoopCount + 1);
        }

        public int GetMaxLoopCount()
        {
            return maxLoopCount;
        }

        public int GetMinLoopCount()
        {
            return minLoopCount;
        }

        public void SetVisible(bool value)
        {
            if (transform != null)
            {
                transform.gameObject.SetActive(value);
            }
        }

        public void SetTextureOffsetX(float value)
        {
            if (material != null)
            {
                material.SetTextureOffset("_MainTex", Vector2.right * value);
            }
        }

        public void ClearTextureOffsetX()
        {
            if (material != null)
            {
                material.SetTextureOffset("_MainTex", Vector2.zero);
            }
        }

        public void ResetPositionX()
        {
            if (transform != null)
            {
                transform.localPosition = Vector3.zero;
            }
        }

        public void SetPositionX(float value)
        {
            if (transform != null)
            {
                transform.localPosition = Vector3.right * value;
            }
        }
    }

    public string[] configInfos;

    private int curLoopCount;
    private int curId;
    private float curPos;
    private float curLen;
    private int nextId;
    private float nextLen;
    private int prevId;
    private float prevLen;

    private BaseObject[] baseObjects;
    private int numBaseObjects;

    private int displayId;
    private int nextDisplayId;

    public override void Init()
    {
        ParseBaseObjects();
        Reset();
    }

    private void ParseBaseObjects()
    {
        numBaseObjects = configInfos.Length;
        baseObjects = new BaseObject[numBaseObjects];

        for (int i = 0; i < numBaseObjects; ++i)
        {
            BaseObject bo = new BaseObject();

            string str = configInfos[i];
            // A leading 0 gives a template entry with a child name and min and max repeat counts,
            // as in "0 Hills 2 4". Any other number gives a gap with min and max lengths, as in "1
            // 3.5 6", read in the invariant culture.
            string[] words = str.Split(' ');
            int index = 0;

            int isTemplate = int.Parse(words[index++]);
            if (isTemplate == 0)
            {
                string templateName = words[index++];
                bo.transform = transform.Find(templateName);
                bo.material = bo.transform.GetComponent<MeshRenderer>().material;
                bo.minLength = bo.maxLength = bo.transform.localScale.x;
                bo.minLoopCount = int.Parse(words[index++]);
                bo.maxLoopCount = int.Parse(words[index++]);
            }
            else
            {
                bo.transform = null;
                bo.material = null;
                bo.minLoopCount = bo.maxLoopCount = 1;
                bo.minLength = float.Parse(words[index++], System.Globalization.CultureInfo.InvariantCulture);
                bo.maxLength = float.Parse(words[index++], System.Globalization.CultureInfo.InvariantCulture);
            }

            baseObjects[i] = bo;
        }
    }

    public override void Reset()
    {
        base.Reset();

        nextId = -1;
        prevId = -1;
        curPos = 0;
        curId = 0;
        // Restarts at entry 0 with a fresh length and repeat count, showing only that entry.
        curLen = baseObjects[curId].GetLength();
        curLoopCount = baseObjects[curId].GetLoopCount();
        for (int i = 0; i < numBaseObjects; ++i)
        {
            baseObjects[i].SetTextureOffsetX(0);
            baseObjects[i].SetVisible(i == curId);
        }
        // No objects count as shown, so the next Run hides nothing before drawing.
        displayId = -1;
        nextDisplayId = -1;
    }

    public override void Run(float dt, float moveTarget)
    {
        // The strip's origin moves at 1 - scale of the camera's speed: scale 0.25 and moveTarget
        // 100 give center 75, which is 25 to the camera's left.
        float center = moveTarget * (1f - layerInfo.scale);
        float left = moveTarget - gameCamera.GetMaxHalfScreenW();
        float right = moveTarget + gameCamera.GetMaxHalfScreenW();

        // Each pass makes one step, and the loop repeats until the current and next segments span
        // left to right.
        while (true)
        {
            float minX = center + curPos - curLen / 2f;
            float maxX = center + curPos + curLen / 2f;

            if (nextId == -1)
            {
                // The screen reaches past the current segment, so a next one is queued: another
                // copy of this entry, or the following entry with a fresh repeat count once the
                // copies run out.
                if (right > maxX)
                {
                    curLoopCount--;
                    if (curLoopCount == 0)
                    {
                        nextId = (curId + 1) % numBaseObjects;
                        curLoopCount = baseObjects[nextId].GetLoopCount();
                    }
                    else
                    {
                        nextId = curId;
                    }

                    nextLen = baseObjects[nextId].GetLength();
                }
                else if (left < minX)
                {
                    // The screen reaches left of the current segment, so it becomes next. A left
                    // neighbour, cached or new, becomes current, and the entry steps back only
                    // when the repeat count is at its maximum.
                    nextId = curId;
                    nextLen = curLen;

                    if (prevId >= 0)
                    {
                        curId = prevId;
                        curLen = prevLen;
                        prevId = -1;
                    }
                    else
                    {
                        if (curLoopCount == baseObjects[curId].GetMaxLoopCount())
                        {
                            curId = (curId + numBaseObjects - 1) % numBaseObjects;
                        }
                        curLen = baseObjects[curId].GetLength();
                    }

                    // Segments touch, so their centres are half of both lengths apart: lengths 6
                    // and 4 move curPos by 5.
                    curPos -= (curLen + nextLen) / 2f;
                }
                else
                {
                    break;
                }
            }
            else
            {
                float nextMaxX = maxX + nextLen;

                if (right > nextMaxX)
                {
                    // The screen passes the next segment too, so the window slides right and
                    // caches the current segment as previous.
                    curPos += (curLen + nextLen) / 2f;

                    prevId = curId;
                    prevLen = curLen;

                    curId = nextId;
                    curLen = nextLen;

                    nextId = -1;
                }
                else if (left < minX)
                {
                    // Dropping the pending next gives back the repeat it used if it was the same
                    // entry. Otherwise the count is set to 1.
                    if (curId == nextId)
                    {
                        curLoopCount++;
                    }
                    else
                    {
                        curLoopCount = 1;
                    }

                    nextId = curId;
                    nextLen = curLen;

                    if (prevId >= 0)
                    {
                        curId = prevId;
                        curLen = prevLen;
                        prevId = -1;
                    }
                    else
                    {
                        if (curLoopCount == baseObjects[curId].GetMaxLoopCount())
                        {
                            curId = (curId + numBaseObjects - 1) % numBaseObjects;
                        }
                        curLen = baseObjects[curId].GetLength();
                    }

                    curPos -= (curLen + nextLen) / 2f;
                }
                else if (right < maxX)
                {
                    // The screen no longer reaches the next segment, so it is dropped and its
                    // repeat given back the same way.
                    if (curId == nextId)
                    {
                        curLoopCount++;
                    }
                    else
                    {
                        curLoopCount = 1;
                    }

                    nextId = -1;
                }
                else if (left > maxX)
                {
                    curPos += (curLen + nextLen) / 2f;

                    prevId = curId;
                    prevLen = curLen;

                    curId = nextId;
                    curLen = nextLen;
                    nextId = -1;
                }
                else
                {
                    break;
                }
            }
        }

        // Undoes last frame's display by clearing the texture offset or positions and hiding both
        // objects.
        if (displayId >= 0)
        {
            if (displayId == nextDisplayId)
            {
                baseObjects[displayId].SetTextureOffsetX(0);
            }
            else
            {
                baseObjects[displayId].ResetPositionX();
                if (nextDisplayId >= 0)
                {
                    baseObjects[nextDisplayId].ResetPositionX();
                }
            }

            baseObjects[displayId].SetVisible(false);
            if (nextDisplayId >= 0)
            {
                baseObjects[nextDisplayId].SetVisible(false);
            }
        }

        displayId = curId;
        nextDisplayId = nextId;

        if (displayId >= 0)
        {
            // Segment centre relative to moveTarget: center 75, curPos 10 and moveTarget 100 give
            // -15.
            float nodePos = center + curPos - moveTarget;

            if (displayId == nextDisplayId)
            {
                // One object shows both copies of the same entry, so it is not moved and its
                // texture scrolls instead: nodePos -2 and curLen 8 give 0.25.
                baseObjects[displayId].SetTextureOffsetX(-nodePos / curLen);
            }
            else
            {
                baseObjects[displayId].SetPositionX(nodePos);
                if (nextDisplayId >= 0)
                {
                    // The next object sits half of both lengths further right, touching the
                    // current one.
                    baseObjects[nextDisplayId].SetPositionX(nodePos + (curLen + nextLen) / 2f);
                }
            }

            baseObjects[displayId].SetVisible(true);
            if (nextDisplayId >= 0)
            {
                baseObjects[nextDisplayId].SetVisible(true);
            }
        }
    }
}
