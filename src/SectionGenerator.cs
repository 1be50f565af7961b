/*
 * Chooses the names of level sections to spawn. Create builds a random, sequential or
 * database-backed generator from the definition's type and calls Init once; callers then use Next
 * to get names and Reset to restart. The base class returns null with no start action.
 * SpawnQueueData pairs a section name with an optional action to run when that section starts.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

internal static class ListExtensions
{
    /// <summary>
    /// An in-place Fisher–Yates shuffle: working back from the end, each slot is swapped with a
    /// random slot at or before it.
    /// </summary>
    public static void Suffle<T>(this List<T> ele)
    {
        System.Random rng = new System.Random();
        int n = ele.Count;
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            var value = ele[k];
            ele[k] = ele[n];
            ele[n] = value;
        }
    }
}

public class SectionGenerator
{
    public static SectionGenerator Create(SectionGeneratorDef def)
    {
        SectionGenerator generator = null;
        switch (def.GetGeneratorType())
        {
            case SectionGeneratorDef.GeneratorType.SEQUENCE:
                generator = new SequenceGenerator();
                break;
            case SectionGeneratorDef.GeneratorType.DATABASE:
                generator = new DBGenerator();
                break;
            case SectionGeneratorDef.GeneratorType.RANDOM:
            // Any unrecognised type falls through to the random generator.
            default:
                generator = new RandomGenerator();
                break;
        }
        if (generator != null)
        {
            generator.Init(def);
        }
        return generator;
    }

    public virtual void Init(SectionGeneratorDef def)
    {
        
    }

    public virtual void Reset()
    {

    }

    public virtual string Next(out Action startCallback)
    {
        startCallback = null;
        return null;
    }
}

internal class RandomGenerator : SectionGenerator
{
    private string[] sectionNames;
    private int numSections;

    public override void Init(SectionGeneratorDef def)
    {
        RandomSectionGeneratorDef sectionGeneratorDef = def as RandomSectionGeneratorDef;
        sectionNames = sectionGeneratorDef.sectionNames;
        numSections = sectionNames.Length;
    }

    public override string Next(out Action startCallback)
    {
        startCallback = null;
        // Range with int bounds excludes the maximum, so ids run from 0 to numSections - 1.
        int sectionId = UnityEngine.Random.Range(0, numSections);
        return sectionNames[sectionId];
    }
}

internal class SequenceGenerator : SectionGenerator
{
    private string[] sectionNames;
    private int numSections;
    private int sectionId = 0;
    private bool isLoop;


    public override void Init(SectionGeneratorDef def)
    {
        SequenceSectionGeneratorDef sectionGeneratorDef = def as SequenceSectionGeneratorDef;
        sectionNames = sectionGeneratorDef.sectionNames;
        numSections = sectionNames.Length;
        isLoop = sectionGeneratorDef.isLoop;
        sectionId = 0;
    }

    public override void Reset()
    {
        sectionId = 0;
    }

    public override string Next(out Action startCallback)
    {
        startCallback = null;
        // Past the end, a looping sequence wraps: with 3 names it returns indices 0, 1, 2, then 0
        // again. A non-looping sequence returns null from then on.
        if (sectionId >= numSections)
        {
            if (isLoop)
            {
                sectionId = sectionId % numSections;
            }
            else
            {
                return null;
            }
        }
        return sectionNames[sectionId++];
    }
}

public struct SpawnQueueData
{
    public string SectionName;
    /// <summary>
    /// Null when the section needs no start action.
    /// </summary>
    public Action OnStartSection;

    public SpawnQueueData(string name)
    {
        SectionName = name;
        OnStartSection = null;
    }

    public SpawnQueueData(string name, Action onStartSection)
    {
        SectionName = name;
        OnStartSection = onStartSection;
    }
}
