using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Copies another text's content every frame so both labels stay in sync.
/// </summary>
public class ContentUpdate : MonoBehaviour {

    public Text TrackObject;
    public Text MyText;
	// Update is called once per frame
	void Update () {
        MyText.text = TrackObject.text;
	}
}
