/*
 * Lists sound names together with a shared base path.
 */
using UnityEngine;

public class SoundDataPack : ScriptableObject
{
	public string basePath;

	public string[] names;
}
