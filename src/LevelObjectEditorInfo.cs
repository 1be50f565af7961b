/*
 * Base editor component for placed level objects. Subclasses override Load and Save to exchange
 * their settings as string arrays. Init records the shape definition, world matrix and tag. Update
 * runs every frame, in edit mode too, refreshing the matrix and the world-space display bounds
 * that GetDisplayRange returns.
 */
using UnityEngine;

[ExecuteInEditMode]
[SelectionBase]
public class LevelObjectEditorInfo : MonoBehaviour
{
    public string objectTag;

    protected ObjectDef objectDef;
    protected ShapeDef[] shapeDefs;
    protected Matrix4x4 matrix;
    protected Vector2 minDisplay;
    protected Vector2 maxDisplay;

    public virtual void Load(string[] properties)
    {
    }

    /// <summary>
    /// The base version yields a null array, so callers must accept null from objects that have no
    /// properties.
    /// </summary>
    public virtual void Save(out string[] properties)
    {
        properties = null;
    }

    /// <summary>
    /// A null or empty tagOverride falls back to the section object's tag, and sectionObjectDef is
    /// read only in that case.
    /// </summary>
    public void Init(ObjectDef objectDef, SectionObjectDef sectionObjectDef, string tagOverride)
    {
        InitShape(objectDef);
        matrix = transform.localToWorldMatrix;

        if (string.IsNullOrEmpty(tagOverride))
        {
            objectTag = sectionObjectDef.objectTag;
        }
        else
        {
            objectTag = tagOverride;
        }
    }

    // This allows us to change shape without
    // rebuilding the object.
    public virtual void InitShape(ObjectDef objDef)
    {
        // An empty shape array is turned into null so that UpdateDisplayRange needs only a null
        // check.
        objectDef = objDef;
        if (objDef != null)
        {
            shapeDefs = objDef.shapes;
            if (shapeDefs.Length == 0)
            {
                shapeDefs = null;
            }
        }
        else
        {
            shapeDefs = null;
        }
    }

    public virtual void Refresh()
    {
    }

    /// <summary>
    /// The matrix must be refreshed first, because UpdateDisplayRange transforms the corners with
    /// it.
    /// </summary>
    public virtual void Update()
    {
        matrix = transform.localToWorldMatrix;
        UpdateDisplayRange();
    }

    /// <summary>
    /// Transforms the four corners of the definition's local display box into world space and keeps
    /// their axis-aligned bounds. For a box from (0,0) to (2,1) rotated 90°, the corners become
    /// (0,0), (0,2), (-1,2) and (-1,0), giving a min of (-1,0) and a max of (0,2).
    /// </summary>
    protected virtual void UpdateDisplayRange()
    {
        if (objectDef != null && shapeDefs != null)
        {
            minDisplay = objectDef.minDisplay;
            maxDisplay = objectDef.maxDisplay;

            Vector2 minMinDisplay = matrix.MultiplyPoint3x4(new Vector2(minDisplay.x, minDisplay.y));
            Vector2 maxMinDisplay = matrix.MultiplyPoint3x4(new Vector2(maxDisplay.x, minDisplay.y));
            Vector2 maxMaxDisplay = matrix.MultiplyPoint3x4(new Vector2(maxDisplay.x, maxDisplay.y));
            Vector2 minMaxDisplay = matrix.MultiplyPoint3x4(new Vector2(minDisplay.x, maxDisplay.y));

            // Both bounds start at the first corner, and each later corner either lowers the min
            // or raises the max. The else-if is enough because a value below the min cannot also
            // exceed the max.
            minDisplay = maxDisplay = minMinDisplay; // matrixed min display

            if (maxMinDisplay.x < minDisplay.x)
            {
                minDisplay.x = maxMinDisplay.x;
            }
            else if (maxMinDisplay.x > maxDisplay.x)
            {
                maxDisplay.x = maxMinDisplay.x;
            }

            if (maxMaxDisplay.x < minDisplay.x)
            {
                minDisplay.x = maxMaxDisplay.x;
            }
            else if (maxMaxDisplay.x > maxDisplay.x)
            {
                maxDisplay.x = maxMaxDisplay.x;
            }

            if (minMaxDisplay.x < minDisplay.x)
            {
                minDisplay.x = minMaxDisplay.x;
            }
            else if (minMaxDisplay.x > maxDisplay.x)
            {
                maxDisplay.x = minMaxDisplay.x;
            }

            if (maxMinDisplay.y < minDisplay.y)
            {
                minDisplay.y = maxMinDisplay.y;
            }
            else if (maxMinDisplay.y > maxDisplay.y)
            {
                maxDisplay.y = maxMinDisplay.y;
            }

            if (maxMaxDisplay.y < minDisplay.y)
            {
                minDisplay.y = maxMaxDisplay.y;
            }
            else if (maxMaxDisplay.y > maxDisplay.y)
            {
                maxDisplay.y = maxMaxDisplay.y;
            }

            if (minMaxDisplay.y < minDisplay.y)
            {
                minDisplay.y = minMaxDisplay.y;
            }
            else if (minMaxDisplay.y > maxDisplay.y)
            {
                maxDisplay.y = minMaxDisplay.y;
            }
        }
        else
        {
            // Without a shape the range collapses to a zero-size point at the position, with z
            // dropped.
            minDisplay = maxDisplay = transform.position;
        }
    }

    /// <summary>
    /// Returns the bounds from the last Update; before the first Update both are zero vectors.
    /// </summary>
    public void GetDisplayRange(out Vector2 minDisplay, out Vector2 maxDisplay)
    {
        minDisplay = this.minDisplay;
        maxDisplay = this.maxDisplay;
    }
}
