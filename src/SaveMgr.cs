/*
 * Keeps save data as an in-memory string-to-string dictionary. SaveInt, SaveString and SaveFloat
 * store values as text, and GetInt, GetString and GetFloat read them back, returning -1, empty or
 * -1f for a missing key. SaveGame flattens the dictionary into one "key=value;key=value" string
 * and passes it to LoopWrapper under a fixed file name. LoadGame reads that string back and
 * rebuilds the dictionary. Both return -1 if LoopWrapper reports saving is not initialized,
 * otherwise LoopWrapper's own result code, so LoadGame must run before reads and SaveGame after
 * writes for values to persist.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using GartaNix;

public class SaveMgr : Singleton<SaveMgr>
{
    private Dictionary<string, string> saveDict = new Dictionary<string,string>();
    /// <summary>
    /// The same name is used by SaveGame and LoadGame, so renaming it stops previously written data
    /// from being loaded.
    /// </summary>
    private string fileName = "badass.sav";
    
    public int SaveGame()
    {
		if(Singleton<LoopWrapper>.Instance.IsSaveGameInit())
		{
        	return Singleton<LoopWrapper>.Instance.Save(fileName, ConvertDictToString(saveDict));
		}
		else return -1;
    }

    private String ConvertDictToString(Dictionary<string,string> dict)
    {
        String result = String.Empty;
        if (dict != null)
        {
            // For example, {"lives":"3","name":"Bo"} becomes "lives=3;name=Bo". Nothing is
            // escaped, so keys must not contain '=' or ';' and values must not contain ';' for the
            // text to parse back unchanged.
            result = string.Join(";", dict.Select(m => m.Key + "=" + m.Value).ToArray());
        }
        return result;
    }

    public void SaveInt(string key, int value)
    {
        if (saveDict != null)
        {
            if(saveDict.ContainsKey(key))
            {
                saveDict[key] = value.ToString();
            }
            else
            {
                saveDict.Add(key, value.ToString());
            }
        }
    }

    public void SaveString(string key, string value)
    {
        if (saveDict != null)
        {
            if (saveDict.ContainsKey(key))
            {
                saveDict[key] = value;
            }
            else
            {
                saveDict.Add(key, value);
            }
        }
    }

    public void SaveFloat(string key, float value)
    {
        if (saveDict != null)
        {
            if (saveDict.ContainsKey(key))
            {
                saveDict[key] = value.ToString();
            }
            else
            {
                saveDict.Add(key, value.ToString());
            }
        }
    }

    public int LoadGame()
    {
        string result = String.Empty;
        int error = 0;
        
		if(Singleton<LoopWrapper>.Instance.IsSaveGameInit())
		{
        	error = Singleton<LoopWrapper>.Instance.Load(fileName, out result);
        	// The dictionary is replaced only on NO_ERROR; on any other code the values already in
        	// memory are kept.
        	if (error == (int)GartaNix.ErrorCode.NO_ERROR)
        	{
            	saveDict = ConvertStringToDict(result);
        	}
		}
		else
			error = -1;		
		
        return error;
    }

    private Dictionary<string, string> ConvertStringToDict(string value)
    {
        Dictionary<string, string> result = new Dictionary<string, string>();
        // An empty loaded string yields an empty dictionary.
        if (value.Length > 0)
        {
            // TrimEnd drops trailing separators so no empty final entry is produced. Splitting
            // with a limit of 2 keeps later '=' in the value: "a=b=c" gives key "a", value "b=c".
            string[] entries = value.TrimEnd(';').Split(';');
            foreach (string entry in entries)
            {
                string[] pair = entry.Split(new char[] { '=' }, 2);
                result.Add(pair[0], pair[1]);
            }
        }
        return result;
    }

    public int GetInt(string key)
    {
        if(saveDict != null && saveDict.ContainsKey(key))
        {
            // A stored -1 cannot be told apart from a missing key.
            return int.Parse(saveDict[key]);
        }
        return -1;
    }

    public string GetString(string key)
    {
        if (saveDict != null && saveDict.ContainsKey(key))
        {
            return saveDict[key];
        }
        return String.Empty;
    }

    public float GetFloat(string key)
    {
        if (saveDict != null && saveDict.ContainsKey(key))
        {
            return float.Parse(saveDict[key]);
        }
        return -1f;
    }

    public void ClearSaveFile()
    {
        if (saveDict != null)
        {
            // Only memory is emptied; the file keeps its contents until SaveGame writes again.
            saveDict.Clear();
        }
    }
}
