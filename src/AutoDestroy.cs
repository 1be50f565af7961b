using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AutoDestroy: MonoBehaviour {

    public float TimeToDestroy = 2f;
	// Use this for initialization
	void Start () {
	
	}

    /// <summary>
    /// Runs on every enable; disabling stops the coroutine, so re-enabling restarts the full delay.
    /// </summary>
    void OnEnable()
    {
        StartCoroutine(DestroyAfter(TimeToDestroy));
    }

	
	// Update is called once per frame
	void Update () {
		
	}


    IEnumerator DestroyAfter(float time) {

        yield return new WaitForSeconds(time);
        Destroy(gameObject);

    }
}
