/*
 * Shows a ring timer while the player is dashing and hides it otherwise, polling the game each
 * frame.
 */
using UnityEngine;

public class BoosterTimer : MonoBehaviour {

    public Material Mat;
    public float Inner;
    public float Outer;
    public GameObject[] Childs;
    public float PercentFixTop = 0.055f;

    private bool isActive;

	// Use this for initialization
	void Awake () {
        // The children start hidden, so the timer stays invisible until a dash begins.
        Hide();

    }

    void Start()
    {
        
        // Mat is used directly, not copied, so these ring parameters apply to every renderer
        // sharing that material.
        Mat.SetFloat("_Inner", Inner);
        Mat.SetFloat("_Outer", Outer);
        Mat.SetFloat("_PercentFixTop", PercentFixTop);
    }

    public void Show()
    {
        foreach (GameObject g in Childs)
        {
            g.SetActive(true);
        }

        isActive = true;
    }

    public void Hide()
    {
        foreach (GameObject g in Childs)
        {
            g.SetActive(false);
        }

        isActive = false;
    }

    // Update is called once per frame
    void Update () {
        if (Game.Instance.IsPlayerDashing())
        {
            if (!this.isActive)
            {
                Show();
            }

            // The game's dash percentage fills the ring and places its head with the same
            // clockwise-from-top math as the booster icons.
            float percent = Game.Instance.GetPlayerDashPercentage();

            float angle = percent * 2 * Mathf.PI;
            Vector2 posHead = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
            posHead = posHead.normalized * (Inner + Outer) / 2f;

            Mat.SetFloat("_Percent", (percent));
            Mat.SetVector("_Head", new Vector4(posHead.x, posHead.y, 0, (Inner + Outer) / 2f));

        }
        else if (isActive)
        {
            Hide();
        }
	
	}
}
