/*
 * Shows or hides the loading screen by toggling its own GameObject.
 */
using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
	public void SetActive(bool value)
	{
		gameObject.SetActive(value);
	}
}
