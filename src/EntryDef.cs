/*
 * A serializable pair of key and value strings, stored in ObjectDef properties.
 */
using System;

[Serializable]
public class EntryDef
{
	public string key;
	public string value;
}
