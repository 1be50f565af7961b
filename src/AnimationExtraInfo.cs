/*
 * Serializable data for per-clip animation metadata: frame-keyed events, hit box shapes grouped by
 * frame, attachments of hit box bodies to named nodes, and free-form name/value properties, all
 * collected in an asset's clip array. Two lookups read this data: a typed property read and a
 * frame-to-hit-box search.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimationClipEventInfo
{
    public int frame;
    public string funcName;
    public string parameter;
}

[Serializable]
public class HitBoxShapeInfo
{
    public int bodyId;
    public Vector2 min, max;
    public float rotation;
}

[Serializable]
public class AnimationClipHitBoxInfo
{
    public int frame;
    public HitBoxShapeInfo[] shapes;
}

[Serializable]
public class HitBoxBodyAttachment
{
    public int bodyId;
    public string nodeName;
    public bool followRotation;
}

[Serializable]
public class AnimationClipProperty
{
    public string name;
    public string value;
}

[Serializable]
public class AnimationClipExtraInfo
{
    public string name;
    public int numFrames;
    public int fps;
    public bool isLoop;
    public AnimationClipEventInfo[] events;
    public AnimationClipHitBoxInfo[] hitBoxes;
    public HitBoxBodyAttachment[] hitBoxBodyAttachments;
    public AnimationClipProperty[] properties;

    /// <summary>
    /// Only the first property with an exactly matching name counts; if its value does not parse as
    /// an int, defaultValue is returned without checking later entries with the same name.
    /// </summary>
    public int GetIntProperty(string name, int defaultValue)
    {
        for (int i = properties.Length, j = 0; j < i; j++)
        {
            if (properties[j].name.Equals(name))
            {
                int result;
                if (int.TryParse(properties[j].value, out result))
                {
                    return result;
                }
                else
                {
                    return defaultValue;
                }
            }
        }

        return defaultValue;
    }

    /// <summary>
    /// Relies on hitBoxes being in ascending frame order: it keeps the last entry whose frame is at
    /// or before the requested one and stops at the first later entry. With frames 0, 5 and 10,
    /// frame 7 yields the frame-5 entry, and frame -1 yields null.
    /// </summary>
    public AnimationClipHitBoxInfo GetHitBoxInfoAtFrame(int frame)
    {
        AnimationClipHitBoxInfo result = null;
        for (int i=0, length=hitBoxes.Length; i<length; i++)
        {
            if (hitBoxes[i].frame <= frame)
            {
                result = hitBoxes[i];
            }
            else
            {
                break;
            }
        }
        return result;
    }
}

public class AnimationExtraInfo : ScriptableObject
{
    public AnimationClipExtraInfo[] clips;
}
