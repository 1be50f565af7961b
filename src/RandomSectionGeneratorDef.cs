/*
 * A generator definition reporting RANDOM, holding a list of section names.
 */
using UnityEngine;

public class RandomSectionGeneratorDef : SectionGeneratorDef
{
	public string[] sectionNames;

	public override GeneratorType GetGeneratorType ()
	{
		return GeneratorType.RANDOM;
	}
}
