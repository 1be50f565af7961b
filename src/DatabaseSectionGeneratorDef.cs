/*
 * A section generator definition with no fields of its own, reporting DATABASE.
 */
using UnityEngine;

public class DatabaseSectionGeneratorDef : SectionGeneratorDef
{
	public override GeneratorType GetGeneratorType ()
	{
		return GeneratorType.DATABASE;
	}
}
