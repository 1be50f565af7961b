/*
 * Draws two blue vertical debug lines each frame, in edit mode too, at world x = 0 and x = width,
 * running from y = -100 to 100 whatever the object's position.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SectionEditorInfo : MonoBehaviour
{
	public float width;
	public string saveName;

    public void Update()
    {
        Vector2 start = 0 * Vector2.right;
        Vector2 finish = width * Vector2.right;
        Debug.DrawLine(new Vector2(start.x, -100), new Vector2(start.x, 100), Color.blue);
        Debug.DrawLine(new Vector2(finish.x, -100), new Vector2(finish.x, 100), Color.blue);
    }
}
