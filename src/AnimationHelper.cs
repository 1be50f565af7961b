/*
 * A ScriptableObject asset that stores path and name strings and an array of named commands, each
 * with string data.
 */
using UnityEngine;

public class AnimationHelper : ScriptableObject
{
    public string dataPath;
    public string controllerSubPath;
    public string overrideFolderPath;
    public string characterName;
    public string armatureName;
    public string prefabPath;
    
    public Command[] commands;

    [System.Serializable]
    public class Command
    {
        public string name;
        public string[] data;
    }
}
