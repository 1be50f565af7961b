/*
 * A generator definition reporting SEQUENCE, with section names and a loop flag.
 */
using UnityEngine;

public class SequenceSectionGeneratorDef : SectionGeneratorDef
{
	public bool isLoop;
	public string[] sectionNames;

	public override GeneratorType GetGeneratorType ()
	{
		return GeneratorType.SEQUENCE;
	}
}
