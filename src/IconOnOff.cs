/*
 * Switches the attached Image between two assigned sprites and resizes it to each sprite's native
 * size.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconOnOff : MonoBehaviour {

    public Sprite onImage;
    public Sprite offImage;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void TurnOn()
    {
        gameObject.GetComponent<Image>().sprite = onImage;
        // Resizing after the swap keeps the rect matched when the two sprites differ in size.
        gameObject.GetComponent<Image>().SetNativeSize();
    }

    public void TurnOff()
    {
        gameObject.GetComponent<Image>().sprite = offImage;
        gameObject.GetComponent<Image>().SetNativeSize();
    }


}
