/*
 * Builds the level as a horizontal strip of sections. Each section is placed at offsetX, and
 * offsetX then moves forward by that section's width. Init reads the section list from Resources,
 * maps each name to an index and creates the section generators. Each Run call queues the next
 * name from the override or the current generator when nothing is pending and the strip's end is
 * near the screen's right edge. In sync mode the queue is drained at once through SpawnNextSync;
 * otherwise the SpawnNext coroutine loads the SectionDef asynchronously and waits for
 * ObjectSpawner. ForceSpawn feeds a named section into the same queue and counters.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class SectionSpawner : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null while no spawner exists.
    /// </summary>
    public static SectionSpawner Instance = null;

    /// <summary>
    /// Section name to index into sectionDefs, rebuilt by each Init from the list file.
    /// </summary>
    private Dictionary<string, int> sectionNameMap;
    /// <summary>
    /// Cache of loaded definitions, indexed like sectionNameMap; an entry stays null until that
    /// section is first spawned.
    /// </summary>
    private SectionDef[] sectionDefs;
    /// <summary>
    /// Index of DUMMY_SECTION in the list, or 0 when the list has no such entry; unknown names
    /// spawn this section instead.
    /// </summary>
    private int defaultSectionId;

    private readonly string DUMMY_SECTION = "SectionIsNotFound";

    /// <summary>
    /// Created in Init, so Run and ForceSpawn need Init to have been called first.
    /// </summary>
    private Queue<SpawnQueueData> spawnQueue = null;
    /// <summary>
    /// True while a spawn is under way; in async mode it stays true across frames until the
    /// SpawnNext coroutine ends, and Run starts nothing new meanwhile.
    /// </summary>
    bool isSpawning = false;

    /// <summary>
    /// Start x of the next section, equal to the summed widths of the sections spawned since Reset.
    /// </summary>
    private float offsetX = 0;

    /// <summary>
    /// Completed spawns; ForceSpawn_Coroutine compares it with its ticket from spawnRegisterCount.
    /// Only Awake zeroes these two counters; Reset leaves them as they are.
    /// </summary>
    int spawnCount = 0;
    /// <summary>
    /// Spawn requests registered so far, by Run and by ForceSpawn.
    /// </summary>
    int spawnRegisterCount = 0;

    private List<SectionGenerator> sectionGenerators = null;
    private int numSectionGenerators = 0;
    /// <summary>
    /// Generator that currently supplies names; it moves round-robin when a generator runs out.
    /// </summary>
    private int sectionGeneratorId = 0;

    /// <summary>
    /// Sections spawned since the last Reset.
    /// </summary>
    private int sectionCount = 0;

    /// <summary>
    /// When non-null, GetNextSectionName returns this name instead of asking a generator.
    /// </summary>
    private string overrideSectionName = null;
    /// <summary>
    /// A positive count is the number of uses left; at zero or below, the override repeats until
    /// ClearOverrideSection.
    /// </summary>
    private int overrideSectionLoopCount = 0;

    private string lastSectionName = null;

    /// <summary>
    /// Added to the screen's right edge in Run; a larger value makes sections spawn further ahead.
    /// </summary>
    private float spawnOffset = 0.0f;

    /// <summary>
    /// True: spawns finish within the calling method. False: spawns run as coroutines over several
    /// frames.
    /// </summary>
    private bool syncMode = true;

    void Awake()
    {
        Instance = this;

        sectionNameMap = new Dictionary<string, int>();

        spawnCount = 0;
        spawnRegisterCount = 0;

        spawnOffset = 0.0f;

        overrideSectionName = null;
        overrideSectionLoopCount = 0;

        syncMode = true;
    }

    public void SetSyncMode(bool value)
    {
        syncMode = value;
    }

    void OnDestroy()
    {
        Instance = null;
    }

    public void SetOverrideSection(string name, int loopCount = 1)
    {
        overrideSectionName = name;
        overrideSectionLoopCount = loopCount;
    }

    public void ClearOverrideSection()
    {
        overrideSectionName = null;
        overrideSectionLoopCount = 0;
    }

    public void SetSpawnOffset(float value)
    {
        spawnOffset = value;
    }

    public void Init(string[] sectionGeneratorNames)
    {
        // The list holds a count on its first line, then one section name per line; a repeated
        // name makes Dictionary.Add throw.
        TextAsset listTxt = Resources.Load<TextAsset>("Sections/list");

        defaultSectionId = 0;

        sectionNameMap.Clear();
        using (StringReader reader = new StringReader(listTxt.text))
        {
            int sectionNumber = int.Parse(reader.ReadLine());
            sectionDefs = new SectionDef[sectionNumber];

            for (int i = 0; i < sectionNumber; ++i)
            {
                string sectionName = reader.ReadLine();

                sectionDefs[i] = null;
                sectionNameMap.Add(sectionName, i);

                if (sectionName.Equals(DUMMY_SECTION))
                {
                    defaultSectionId = i;
                }
            }
        }

        spawnQueue = new Queue<SpawnQueueData>();
        isSpawning = false;

        // A null array leaves no generators.
        if (null == sectionGeneratorNames)
        {
            numSectionGenerators = 0;
            sectionGenerators = null;
        }
        else
        {
            numSectionGenerators = sectionGeneratorNames.Length;

            // The list is reused and cleared on later Init calls rather than replaced.
            if (null == sectionGenerators)
            {
                sectionGenerators = new List<SectionGenerator>();
            }
            else
            {
                sectionGenerators.Clear();
            }

            for (int i = 0; i < numSectionGenerators; ++i)
            {
                SectionGeneratorDef sectionGeneratorDef = Resources.Load<SectionGeneratorDef>("SectionGenerators/" + sectionGeneratorNames[i]);
                sectionGenerators.Add(SectionGenerator.Create(sectionGeneratorDef));
            }

            sectionGeneratorId = 0;
        }

        // Rewinds offsetX, the counters and every generator to their start.
        Reset();
    }

    public int GetSectionCount()
    {
        return sectionCount;
    }

    public float GetOffsetX()
    {
        return offsetX;
    }

    /// <summary>
    /// The override wins over the generators. Only a generator can supply a start callback, so it
    /// stays null for override names.
    /// </summary>
    private string GetNextSectionName(out Action startCallback)
    {
        string nextSectionName = null;

        startCallback = null;

        bool useOverrideSection = (null != overrideSectionName);
        if (useOverrideSection)
        {
            nextSectionName = overrideSectionName;

            if (overrideSectionLoopCount > 0)
            {
                --overrideSectionLoopCount;

                if (0 == overrideSectionLoopCount)
                {
                    overrideSectionName = null;
                }
            }
        }
        else
        {
            // A null name means the current generator is exhausted. The next one, wrapping around,
            // is reset and asked instead; with three generators, id 2 moves to (2 + 1) % 3 = 0.
            while (true)
            {
                SectionGenerator sectionGenerator = sectionGenerators[sectionGeneratorId];
                nextSectionName = sectionGenerator.Next(out startCallback);
                if (null == nextSectionName)
                {
                    sectionGeneratorId = (sectionGeneratorId + 1) % numSectionGenerators;
                    sectionGenerators[sectionGeneratorId].Reset();
                }
                else
                {
                    break;
                }
            }
        }

        return nextSectionName;
    }

    public string GetLastSectionName()
    {
        return lastSectionName;
    }

    public void ForceSpawn(string sectionName, Action endAction = null)
    {
        if (syncMode)
        {
            ForceSpawnSync(sectionName, endAction);
        }
        else
        {
            StartCoroutine(ForceSpawn_Coroutine(sectionName, endAction));
        }
    }

    /// <summary>
    /// Matches SpawnNextSync's ++spawnCount. While a spawn is marked in progress, the name joins
    /// the queue and the whole queue is drained now, so earlier queued sections keep their order
    /// ahead of it.
    /// </summary>
    private void ForceSpawnSync(string sectionName, Action endAction)
    {
        ++spawnRegisterCount;

        if (!isSpawning)
        {
            SpawnNextSync(sectionName, null);
        }
        else
        {
            spawnQueue.Enqueue(new SpawnQueueData(sectionName, null));

            while (spawnQueue.Count > 0)
            {
                SpawnQueueData spawnQueueData = spawnQueue.Dequeue();
                SpawnNextSync(spawnQueueData.SectionName, spawnQueueData.OnStartSection);
            }
        }

        if (null != endAction)
        {
            endAction();
        }
    }

    private IEnumerator ForceSpawn_Coroutine(string sectionName, Action endAction)
    {
        // Takes a ticket equal to the number of spawns requested before this one; waiting until
        // spawnCount passes it means the earlier spawns and this one have finished.
        int spawnId = spawnRegisterCount++;

        // When idle, this spawn runs directly. Otherwise it waits in the queue for Run to pick it
        // up.
        if (!isSpawning)
        {
            yield return SpawnNext(sectionName);
        }
        else
        {
            spawnQueue.Enqueue(new SpawnQueueData(sectionName, null));

            // For example, a ticket of 5 waits until spawnCount reaches 6.
            while (spawnCount <= spawnId)
            {
                yield return null;
            }
        }

        if (null != endAction)
        {
            endAction();
        }
    }

    /// <summary>
    /// Unknown names are swapped for the dummy section, and lastSectionName records the name
    /// actually used. The definition is loaded at once on first use, registered at offsetX, and
    /// then offsetX moves past its width.
    /// </summary>
    private void SpawnNextSync(string sectionName, Action startCallback)
    {
        isSpawning = true;

        lastSectionName = sectionName;
        int id;
        if (!sectionNameMap.TryGetValue(lastSectionName, out id))
        {
            id = defaultSectionId;
            lastSectionName = DUMMY_SECTION;
        }

        SectionDef sectionDef = sectionDefs[id];
        if (null == sectionDef)
        {
            sectionDef = Resources.Load<SectionDef>("Sections/" + lastSectionName);
            sectionDefs[id] = sectionDef;
        }

        ++sectionCount;

        // The section's origin is (offsetX, 0).
        ObjectSpawner.Instance.RegisterSpawnSync(sectionDef, offsetX * Vector2.right, startCallback);

        // With offsetX at 40 and a width of 20, the next section starts at 60.
        float nextOffsetX = offsetX + sectionDef.width;
        offsetX = nextOffsetX;
        ++spawnCount;

        isSpawning = false;
    }

    /// <summary>
    /// Same steps as SpawnNextSync, but the load is asynchronous and the method waits for
    /// ObjectSpawner's RegisterSpawn coroutine. offsetX changes only after registration, so a new
    /// spawn must not start before this one ends.
    /// </summary>
    private IEnumerator SpawnNext(string sectionName, Action startCallback = null)
    {
        isSpawning = true;

        lastSectionName = sectionName;
        int id;
        if (!sectionNameMap.TryGetValue(lastSectionName, out id))
        {
            id = defaultSectionId;
            lastSectionName = DUMMY_SECTION;
        }

        SectionDef sectionDef = sectionDefs[id];
        if (null == sectionDef)
        {
            ResourceRequest loadRequest = Resources.LoadAsync<SectionDef>("Sections/" + lastSectionName);

            // The request is polled once per frame until the asset is ready.
            while (!loadRequest.isDone)
            {
                yield return null;
            }

            sectionDef = loadRequest.asset as SectionDef;

            sectionDefs[id] = sectionDef;
        }

        ++sectionCount;

        yield return ObjectSpawner.Instance.RegisterSpawn(sectionDef, offsetX * Vector2.right, startCallback);

        float nextOffsetX = offsetX + sectionDef.width;
        offsetX = nextOffsetX;
        ++spawnCount;

        isSpawning = false;
    }

    /// <summary>
    /// Leaves spawnQueue and the spawn counters untouched; lastSectionName becomes an empty string
    /// rather than null.
    /// </summary>
    public void Reset()
    {
        offsetX = 0;

        sectionGeneratorId = 0;
        sectionCount = 0;

        lastSectionName = string.Empty;

        ClearOverrideSection();

        for (int i = 0; i < numSectionGenerators; ++i)
        {
            sectionGenerators[i].Reset();
        }
    }

    public bool IsSpawning()
    {
        return isSpawning;
    }

    public void Run()
    {
        // With the screen's right edge at 30 and spawnOffset at 10, the threshold is 40. offsetX
        // 35 queues a section, while offsetX 45 does not.
        float threshold = Game.Instance.GetScreenRight() + spawnOffset;

        // At most one new name is queued per call, and only when the queue is empty and nothing is
        // spawning.
        if (!isSpawning && spawnQueue.Count == 0 && offsetX <= threshold)
        {
            ++spawnRegisterCount;
            Action startCallback;
            string sectionName = GetNextSectionName(out startCallback);
            spawnQueue.Enqueue(new SpawnQueueData(sectionName, startCallback));
        }

        if (syncMode)
        {
            while (spawnQueue.Count > 0)
            {
                SpawnQueueData spawnQueueData = spawnQueue.Dequeue();
                SpawnNextSync(spawnQueueData.SectionName, spawnQueueData.OnStartSection);
            }
        }
        else
        {
            // Async mode starts at most one coroutine per call, and only when the previous spawn
            // has finished.
            if (!isSpawning)
            {
                if (spawnQueue.Count > 0)
                {
                    SpawnQueueData spawnQueueData = spawnQueue.Dequeue();
                    StartCoroutine(SpawnNext(spawnQueueData.SectionName, spawnQueueData.OnStartSection));
                }
            }
        }

    }
}
