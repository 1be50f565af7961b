using UnityEngine;

public class Bubble : MonoBehaviour {
    Animator animator;
    
	// Use this for initialization
    void Awake()
    {
        animator = GetComponent<Animator>();
    }

	// Use this for initialization
	void Start () {
	
	}
    
	// Update is called once per frame
	void Update () {
	}

    public void Play(Vector2 pos)
    {
        // Keeps the existing z so the bubble's depth and draw order do not change when it is
        // placed.
        transform.localPosition = new Vector3(pos.x, pos.y, transform.localPosition.z);
        // Layer 0 at normalized time 0, so the pop restarts from the first frame even if it is
        // already playing.
        animator.Play("Bubble_Pop", 0, 0);
    }

    public void Move(float amount)
    {
        transform.localPosition += Vector3.left * amount;
    }

    public void Reset()
    {
    }
}
