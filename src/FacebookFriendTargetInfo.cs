/*
 * Data holder pairing a Facebook friend id with score and avatar.
 */
using UnityEngine;

public class FacebookFriendTargetInfo {
	public float score;
	public string facebookId;
	public Texture2D avatar;
}
