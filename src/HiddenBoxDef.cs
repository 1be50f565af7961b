/*
 * Lists the hidden object names of a hidden box.
 */
using UnityEngine;

public class HiddenBoxDef : ObjectDef
{
	public string[] hiddenObjectNames;
}
