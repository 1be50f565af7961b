/*
 * Asset that pairs an environment subfolder name with a list of prefab names.
 */
using UnityEngine;

public class EnvPrefabMapper : ScriptableObject
{
    public string envSubFolderName;
    public string[] prefabNames;
}
