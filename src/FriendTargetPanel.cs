/*
 * Shows a friend's avatar and a distance; a null texture keeps the current avatar, while a new one
 * is shown at its native size.
 */
using UnityEngine;
using UnityEngine.UI;

public class FriendTargetPanel : MonoBehaviour {

	public RawImage avatar;
	public Text distanceText;

	public void SetVisible(bool value)
	{
		gameObject.SetActive(value);
	}

	public void SetAvatar(Texture2D texture)
	{
		if (texture != null)
		{
			avatar.texture = texture;
			avatar.SetNativeSize();
		}
	}

	public void SetTargetDistance(int value)
	{
		distanceText.text = value.ToString();
	}
}
