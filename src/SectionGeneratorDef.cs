/*
 * The base generator definition. Subclasses override GetGeneratorType, and this base returns
 * UNKNOWN.
 */
using UnityEngine;

public class SectionGeneratorDef : ScriptableObject
{
	public enum GeneratorType
	{
		UNKNOWN = -1,

		RANDOM,
		SEQUENCE,
		DATABASE,
		MENU,
	}

	public virtual GeneratorType GetGeneratorType()
	{
		return GeneratorType.UNKNOWN;
	}
}
