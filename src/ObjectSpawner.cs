/*
 * Loads level-object prefabs and definitions from Resources, keeps pooled instances of them, and
 * moves them into and out of the scene as the screen scrolls right. Section data is registered
 * first, either synchronously or as a coroutine, into queues sorted by left edge: pooled pre-spawn
 * records for ordinary objects, and merged GroundSpawner runs for ground and platform pieces. Each
 * Run call spawns what has come within a margin of the screen's right edge and unspawns what has
 * fallen behind the left edge. Awake must run before Init, which creates the pools and warms the
 * caches. ChangeEnvironment reloads environment-specific prefabs and swaps them into live objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Nito.Collections;

public class ObjectSpawner : MonoBehaviour {
  /// <summary>
  /// Number of section objects that RegisterSpawn registers before yielding an extra frame. It is
  /// also used as the initial size of the Adudu and arrow prefab pools.
  /// </summary>
  private const int REGISTER_SPAWN_PER_FRAME = 20;
  /// <summary>
  /// Set in Awake, and null until a spawner has woken.
  /// </summary>
  public static ObjectSpawner Instance = null;
  /// <summary>
  /// Cached load result for one prefab name, shared by every ObjectData that resolves to that name.
  /// prefab is the dummy prefab when loading failed. envFolder is empty when no environment variant
  /// is used. pool stays null unless CreatePrefabPool was called for the name.
  /// </summary>
  public class PrefabData {
    public string folder;
    public string name;
    public bool hasEnvMapper;
    public GameObject prefab;
    public string envFolder;
    public PrefabPool pool;
  };
  /// <summary>
  /// Cached data for one object name. definition is null when no ObjectDef asset exists, and the
  /// bounds then come from the prefab's sprite. The bounds are untransformed; registration maps
  /// them through position, rotation and scale.
  /// </summary>
  public class ObjectData {
    public ObjectDef definition;
    public Vector2 minBound;
    public Vector2 maxBound;
    public PrefabData prefabData;
    public AnimationExtraInfo animationExtraInfo;
  };
  /// <summary>
  /// One queued spawn request, taken from preSpawnDataPool. minBound and maxBound hold the
  /// world-space box after the transform, and minBound.x is the key that keeps preSpawnDataList
  /// sorted.
  /// </summary>
  private class LevelObjectPreSpawnData {
    public string name;
    public Vector2 position;
    public float rotation;
    public Vector2 scale;
    public int layer;
    public Vector2 minBound;
    public Vector2 maxBound;
    public string[] properties;
  };
  /// <summary>
  /// Single-slot holder that carries a result out of a coroutine, because an IEnumerator cannot
  /// return a value. Callers read the item as soon as the inner enumerator finishes, then Reset it,
  /// so each shared request object holds one result at a time.
  /// </summary>
  private class ObjectWrapper<T> where T : class {
    private T item;
    public ObjectWrapper() {
      item = null;
    }
    public void Reset() {
      item = null;
    }
    public void SetItem(T item) {
      this.item = item;
    }
    public T GetItem() {
      return item;
    }
  }
  /// <summary>
  /// Loaded in Init and used as the fallback whenever a prefab fails to load. Prefabs loaded before
  /// Init fall back to null instead.
  /// </summary>
  private GameObject dummyPrefab;
  /// <summary>
  /// Every pool made by CreatePrefabPool, in creation order; DelayInit walks this list.
  /// </summary>
  private List<PrefabPool> prefabPools;

  /// <summary>
  /// Keyed by prefab name only, so the first GetPrefab call for a name fixes its folder and
  /// environment mapping. Later calls that pass another folder get the cached entry unchanged.
  /// </summary>
  private Dictionary<string, PrefabData> prefabCache;
  /// <summary>
  /// Keyed by object name. The override folder passed to GetObject only matters on the first call
  /// for a name.
  /// </summary>
  private Dictionary<string, ObjectData> objectCache;
  private ObjectPool<LevelObjectPreSpawnData> preSpawnDataPool;
  /// <summary>
  /// Pending spawns sorted ascending by minBound.x, with ties kept in registration order.
  /// CheckSpawn consumes them from the front.
  /// </summary>
  private Deque<LevelObjectPreSpawnData> preSpawnDataList;

  /// <summary>
  /// Shared result slots for GetObjectAsync and GetPrefabAsync.
  /// </summary>
  private ObjectWrapper<ObjectData> objectDataRequest;
  private ObjectWrapper<PrefabData> prefabDataRequest;

  /// <summary>
  /// Indexed by (int)ObjectDef.poolType. Init fills only some of the 60 slots, so every pool type
  /// used by a spawned definition must have its slot filled there.
  /// </summary>
  private ObjectPool<LevelObject>[] levelObjectPools;

  /// <summary>
  /// Maps names used in section data to runtime object names, and objectNameInvMap holds the
  /// reverse. Both are filled only through AddNameMap, so they stay in step.
  /// </summary>
  private Dictionary<string, string> objectNameMap;
  private Dictionary<string, string> objectNameInvMap;
  /// <summary>
  /// Per-character cage setup called by PlayerCageInit, keyed by the player's GameObject name.
  /// </summary>
  private Dictionary<string, Action<GameObject>> playerCageInitFuncMap;
  /// <summary>
  /// Sorted in LoadEnvironment so that BinarySearch can test whether a prefab has a variant in
  /// envPrefabFolder.
  /// </summary>
  private List<string> envPrefabNames;
  private string envPrefabFolder;

  /// <summary>
  /// Kept sorted ascending by max bound x, so CheckUnspawn can stop at the first object still on
  /// screen.
  /// </summary>
  private LinkedList<LevelObject> staticLevelObjects;
  /// <summary>
  /// Appended in spawn order; every entry is tested each frame.
  /// </summary>
  private LinkedList<LevelObject> dynamicLevelObjects;
  /// <summary>
  /// Filled through the mark-unspawn callback set in InsertLevelObjectToList, and drained in
  /// CheckUnspawn or Reset, so Unspawn runs after the list walks rather than inside them.
  /// </summary>
  private List<LevelObject> pendingUnspawnLevelObjects;

  /// <summary>
  /// Ground runs waiting for Spawn to succeed, sorted ascending by GetSpawnLeftBound.
  /// groundUnspawnList holds runs whose Spawn succeeded and which stay there until Unspawn returns
  /// true.
  /// </summary>
  private LinkedList<GroundSpawner> groundSpawnList;
  private LinkedList<GroundSpawner> groundUnspawnList;

  /// <summary>
  /// Fixed shape of a named ground or platform piece: its length in units, its body and display
  /// type codes, and an offset added to the section position to get the piece's left edge.
  /// </summary>
  private struct SpecificGroundSpawnInfo {
    public int length;
    public int bodyType;
    public int displayType;
    public Vector2 offset;
    public SpecificGroundSpawnInfo(int length, int bodyType, int displayType, Vector2 offset) {
      this.length = length;
      this.bodyType = bodyType;
      this.displayType = displayType;
      this.offset = offset;
    }
  };
  /// <summary>
  /// Filled in Awake. A Ground or Platform name that is missing here and is not ScalePlatform is
  /// dropped during registration.
  /// </summary>
  private Dictionary<string, SpecificGroundSpawnInfo> specificGroundSpawnInfos;

  private LinkManager<LevelObject> levelObjectLinkManager;
  private LinkManager<PrefabPoolObject> poolObjectLinkManager;

  /// <summary>
  /// Gate for spawning Cage objects. SetEnableCage can turn it off, and it is turned back on
  /// whenever a section starts in CheckSpawn.
  /// </summary>
  private bool enableCage;
  /// <summary>
  /// Horizontal span of one registered section. Once the player's x reaches start, CheckSpawn fires
  /// startCallback and makes name the current section.
  /// </summary>
  private struct SectionSpawnInfo {
    public float start;
    public float end;
    public string name;
    public Action startCallback;
  };
  /// <summary>
  /// Sections in registration order. CheckSpawn only looks at the first one, so a section waits
  /// behind any earlier-registered section whose start has not been reached.
  /// </summary>
  private LinkedList<SectionSpawnInfo> sectionSpawnList;
  private string currentSectionName;

  public ObjectSpawner() {
  }

  public string GetCurrentSectionName() {
    return currentSectionName;
  }

  public void SetEnableCage(bool value) {
    enableCage = value;
  }

  /// <summary>
  /// Returns the runtime name for a section-data name, or the name itself when no mapping exists.
  /// </summary>
  public string GetMapName(string name) {
    string newName;
    if (objectNameMap.TryGetValue(name, out newName)) {
      return newName;
    }
    return name;
  }

  /// <summary>
  /// Reverse of GetMapName: returns the section-data name for a runtime name, or the input
  /// unchanged.
  /// </summary>
  public string GetInvMapName(string name) {
    string newName;
    if (objectNameInvMap.TryGetValue(name, out newName)) {
      return newName;
    }
    return name;
  }

  /// <summary>
  /// Dictionary.Add throws on a duplicate key, so each source name and each target name may be
  /// mapped only once.
  /// </summary>
  private void AddNameMap(string name, string newName) {
    objectNameMap.Add(name, newName);
    objectNameInvMap.Add(newName, name);
  }

  /// <summary>
  /// Builds every collection plus the fixed name and ground tables. It must run before Init,
  /// LoadEnvironment or any registration, since all of them use these collections.
  /// </summary>
  private void Awake() {
    Instance = this;
    objectCache = new Dictionary<string, ObjectData>();
    prefabPools = new List<PrefabPool>();

    preSpawnDataPool = new ObjectPool<LevelObjectPreSpawnData>();
    preSpawnDataList = new Deque<LevelObjectPreSpawnData>();

    objectDataRequest = new ObjectWrapper<ObjectData>();
    prefabDataRequest = new ObjectWrapper<PrefabData>();

    levelObjectPools = new ObjectPool<LevelObject>[60];
    prefabCache = new Dictionary<string, PrefabData>();

    envPrefabNames = new List<string>();
    envPrefabFolder = null;

    staticLevelObjects = new LinkedList<LevelObject>();
    dynamicLevelObjects = new LinkedList<LevelObject>();
    pendingUnspawnLevelObjects = new List<LevelObject>();

    groundSpawnList = new LinkedList<GroundSpawner>();
    groundUnspawnList = new LinkedList<GroundSpawner>();

    objectNameMap = new Dictionary<string, string>();
    objectNameInvMap = new Dictionary<string, string>();
    playerCageInitFuncMap = new Dictionary<string, Action<GameObject>>();
    playerCageInitFuncMap.Add("BBBFire", BBBFire.CageInit);
    playerCageInitFuncMap.Add("Fang", Fang.CageInit);
    playerCageInitFuncMap.Add("Yaya", Yaya.CageInit);
    // Section data using the left-hand names is spawned as the right-hand runtime objects. For
    // example, StaticEnemy becomes Adudu, which the section registration then swaps for a random
    // static enemy.
    AddNameMap("Medal", "Energy");
    AddNameMap("BigMedal", "BigEnergy");
    AddNameMap("StaticEnemy", "Adudu");
    AddNameMap("MovingEnemy", "AduduMoving");
    AddNameMap("StaticEnemy2", "Pirate");
    AddNameMap("BigStaticEnemy", "MegaProbe");
    AddNameMap("HopperEnemy", "MultiMonster");
    AddNameMap("UFOPatrolEnemy", "Probe");
    AddNameMap("Barrel", "Bomb");
    AddNameMap("Rocket", "RocketBBB");
    specificGroundSpawnInfos = new Dictionary<string, SpecificGroundSpawnInfo>();
    // Offsets shift the section position to the piece's left edge. GroundFull at x 10, with offset
    // -1.5 and length 3, covers 8.5 to 11.5, while GroundRight with offset 0 starts at the
    // position itself. The Ground, HighGround and Platform families differ only in their body and
    // display type codes.
    specificGroundSpawnInfos.Add("GroundLeft", new SpecificGroundSpawnInfo(2, 0, 0, new Vector2(-2, 0)));
    specificGroundSpawnInfos.Add("GroundRight", new SpecificGroundSpawnInfo(2, 0, 0, new Vector2(0, 0)));
    specificGroundSpawnInfos.Add("GroundFull", new SpecificGroundSpawnInfo(3, 0, 0, new Vector2(-1.5f, 0)));
    specificGroundSpawnInfos.Add("GroundMid", new SpecificGroundSpawnInfo(2, 0, 0, new Vector2(-1, 0)));
    specificGroundSpawnInfos.Add("GroundMid1_2", new SpecificGroundSpawnInfo(1, 0, 0, new Vector2(-0.5f, 0)));
    specificGroundSpawnInfos.Add("GroundMid2", new SpecificGroundSpawnInfo(4, 0, 0, new Vector2(-2, 0)));
    specificGroundSpawnInfos.Add("GroundMid3", new SpecificGroundSpawnInfo(6, 0, 0, new Vector2(-3, 0)));
    specificGroundSpawnInfos.Add("HighGroundLeft", new SpecificGroundSpawnInfo(2, 1, 0, new Vector2(-2, 0)));
    specificGroundSpawnInfos.Add("HighGroundRight", new SpecificGroundSpawnInfo(2, 1, 0, new Vector2(0, 0)));
    specificGroundSpawnInfos.Add("HighGroundFull", new SpecificGroundSpawnInfo(3, 1, 0, new Vector2(-1.5f, 0)));
    specificGroundSpawnInfos.Add("HighGroundMid", new SpecificGroundSpawnInfo(2, 1, 0, new Vector2(-1, 0)));
    specificGroundSpawnInfos.Add("HighGroundMid1_2", new SpecificGroundSpawnInfo(1, 1, 0, new Vector2(-0.5f, 0)));
    specificGroundSpawnInfos.Add("HighGroundMid2", new SpecificGroundSpawnInfo(4, 1, 0, new Vector2(-2, 0)));
    specificGroundSpawnInfos.Add("HighGroundMid3", new SpecificGroundSpawnInfo(6, 1, 0, new Vector2(-3, 0)));
    specificGroundSpawnInfos.Add("PlatformLeft", new SpecificGroundSpawnInfo(2, 1, 1, new Vector2(-2, 0)));
    specificGroundSpawnInfos.Add("PlatformRight", new SpecificGroundSpawnInfo(2, 1, 1, new Vector2(0, 0)));
    specificGroundSpawnInfos.Add("PlatformFull", new SpecificGroundSpawnInfo(3, 1, 1, new Vector2(-1.5f, 0)));
    specificGroundSpawnInfos.Add("PlatformMid", new SpecificGroundSpawnInfo(2, 1, 1, new Vector2(-1, 0)));
    specificGroundSpawnInfos.Add("PlatformMid1_2", new SpecificGroundSpawnInfo(1, 1, 1, new Vector2(-0.5f, 0)));
    specificGroundSpawnInfos.Add("PlatformMid2", new SpecificGroundSpawnInfo(4, 1, 1, new Vector2(-2, 0)));
    specificGroundSpawnInfos.Add("PlatformMid3", new SpecificGroundSpawnInfo(6, 1, 1, new Vector2(-3, 0)));

    levelObjectLinkManager = new LinkManager<LevelObject>();
    poolObjectLinkManager = new LinkManager<PrefabPoolObject>();

    sectionSpawnList = new LinkedList<SectionSpawnInfo>();
    // Stays empty until the first section start is reached in CheckSpawn.
    currentSectionName = string.Empty;
    enableCage = true;
  }

  /// <summary>
  /// Returns the live list itself, not a copy; static objects are sorted by max bound x.
  /// </summary>
  public LinkedList<LevelObject> GetStaticLevelObjectList() {
    return staticLevelObjects;
  }

  public LinkedList<LevelObject> GetDynamicLevelObjectList() {
    return dynamicLevelObjects;
  }

  /// <summary>
  /// Installed on every level object as its mark-unspawn callback, so the object is queued rather
  /// than unspawned in the middle of a walk.
  /// </summary>
  private void AddToPendingUnspawnList(LevelObject levelObject) {
    pendingUnspawnLevelObjects.Add(levelObject);
  }

  /// <summary>
  /// Loads an EnvPrefabMapper from Resources/Environments/&lt;name&gt; and records its subfolder
  /// and prefab names. The sort is required by the BinarySearch calls in GetPrefab, GetPrefabAsync
  /// and ChangeEnvironment. This only updates the lookup; prefabs already cached keep their folders
  /// until ChangeEnvironment runs.
  /// </summary>
  public void LoadEnvironment(string name) {
    envPrefabNames.Clear();
    EnvPrefabMapper envPrefabMapper = Resources.Load<EnvPrefabMapper>("Environments/" + name);
    envPrefabFolder = envPrefabMapper.envSubFolderName;
    string[] prefabNames = envPrefabMapper.prefabNames;
    int numPrefabs = prefabNames.Length;
    for (int i = 0; i < numPrefabs; i++) {
      envPrefabNames.Add(prefabNames[i]);
    }
    envPrefabNames.Sort();
  }

  /// <summary>
  /// Switches environment in place. Every cached prefab with an environment mapper has its env
  /// folder recomputed. Those whose folder changed are reloaded, with the dummy as fallback, and
  /// their pools are handed the new prefab. Then every live static and dynamic object whose
  /// ObjectData points to a changed prefab has its GameObject swapped.
  /// </summary>
  public void ChangeEnvironment(string name) {
    LoadEnvironment(name);
    HashSet<PrefabData> changedPrefabDataSet = new HashSet<PrefabData>();
    foreach (PrefabData prefabData in prefabCache.Values) {
      if (!prefabData.hasEnvMapper) {
        continue;
      }
      string prevFolder = prefabData.envFolder;
      // If the name is found in the new environment's sorted list, the variant in its subfolder is
      // used; otherwise the base prefab is used.
      if (envPrefabNames.BinarySearch(prefabData.name) >= 0) {
        prefabData.envFolder = envPrefabFolder;
      } else {
        prefabData.envFolder = string.Empty;
      }
      // An unchanged folder means the loaded prefab is still correct, so no reload or swap is
      // needed.
      if (prefabData.envFolder.Equals(prevFolder)) {
        continue;
      }
      // The path is folder/name, or folder/envFolder/name when envFolder is set. For example,
      // folder LevelObjects/Prefabs, env folder E and name GroundLeft load
      // LevelObjects/Prefabs/E/GroundLeft.
      prefabData.prefab = Resources.Load<GameObject>(prefabData.folder + "/" + (!string.IsNullOrEmpty(prefabData.envFolder) ? (prefabData.envFolder + "/") : string.Empty) + prefabData.name);
      if (prefabData.prefab == null) {
        prefabData.prefab = dummyPrefab;
      }
      PrefabPool prefabPool = prefabData.pool;
      if (prefabPool != null) {
        prefabPool.ReplacePrefab(prefabData.prefab);
      }
      // Collected so that the live-object walks below touch only objects built from a reloaded
      // prefab.
      changedPrefabDataSet.Add(prefabData);
    }

    {
      LinkedListNode<LevelObject> currentNode = staticLevelObjects.First;
      while (currentNode != null) {
        LevelObject levelObject = currentNode.Value;
        // Looked up by the object's name, which SpawnLevelObject sets from the object name;
        // objects with no cache entry are left alone.
        ObjectData objectData = GetObjectIfExists(levelObject.GetName());
        if (objectData != null) {
          PrefabData prefabData = objectData.prefabData;
          if (changedPrefabDataSet.Contains(prefabData)) {
            // Pooled objects have their pool entry rebuilt on the new prefab and take its
            // GameObject; unpooled objects get a fresh instance.
            PrefabPoolObject levelObjectPool = levelObject.GetPrefabPoolObject();
            if (levelObjectPool != null) {
              levelObjectPool.GetPool().ReplacePrefab(prefabData.prefab, levelObjectPool);
              levelObject.SwapGameObject(levelObjectPool.GetGameObject());
            } else {
              GameObject gameObject = GameObject.Instantiate(prefabData.prefab);
              levelObject.SwapGameObject(gameObject);
            }
          }
        }
        currentNode = currentNode.Next;
      }
    }
    {
      // Same swap as for the static objects above.
      LinkedListNode<LevelObject> currentNode = dynamicLevelObjects.First;
      while (currentNode != null) {
        LevelObject levelObject = currentNode.Value;
        ObjectData objectData = GetObjectIfExists(levelObject.GetName());
        if (objectData != null) {
          PrefabData prefabData = objectData.prefabData;
          if (changedPrefabDataSet.Contains(prefabData)) {
            PrefabPoolObject levelObjectPool = levelObject.GetPrefabPoolObject();
            if (levelObjectPool != null) {
              levelObjectPool.GetPool().ReplacePrefab(prefabData.prefab, levelObjectPool);
              levelObject.SwapGameObject(levelObjectPool.GetGameObject());
            } else {
              GameObject gameObject = GameObject.Instantiate(prefabData.prefab);
              levelObject.SwapGameObject(gameObject);
            }
          }
        }
        currentNode = currentNode.Next;
      }
    }
  }

  /// <summary>
  /// Creates the prefab pools, warms the ObjectData cache for most level objects, then fills
  /// levelObjectPools. Awake must have run first. dummyPrefab is loaded before anything else so
  /// every later failed load falls back to it. Because prefabCache is keyed by name, the folder and
  /// environment flag given to CreatePrefabPool here win over any later lookup of the same name.
  /// </summary>
  public void Init() {
    Transform environmentNode = Game.Instance.GetEnvironmentNode();
    dummyPrefab = Resources.Load<GameObject>("LevelObjects/Prefabs/Dummy");

    // Explosion and impact effects are not environment-mapped and have no parent transform.
    CreatePrefabPool("ExplosionBBB", 5, -1, null, "LevelObjects/Prefabs", false);
    CreatePrefabPool("ImpactBBB", 2, -1, null, "LevelObjects/Prefabs", false);
    GetObject("ExplosionBBB");
    GetObject("ImpactBBB");

    // Ground and platform pieces are environment-mapped and parented under the environment node.
    CreatePrefabPool("GroundLeft", 5, -1, environmentNode, "LevelObjects/Prefabs", true);
    CreatePrefabPool("GroundRight", 5, -1, environmentNode, "LevelObjects/Prefabs", true);
    CreatePrefabPool("GroundFull", 5, -1, environmentNode, "LevelObjects/Prefabs", true);
    CreatePrefabPool("GroundMid", 15, -1, environmentNode, "LevelObjects/Prefabs", true);
    CreatePrefabPool("GroundMid1_2", 15, -1, environmentNode, "LevelObjects/Prefabs", true);
    CreatePrefabPool("GroundMid2", 15, -1, environmentNode, "LevelObjects/Prefabs", true);
    CreatePrefabPool("GroundMid3", 15, -1, environmentNode, "LevelObjects/Prefabs", true);
    GetObject("GroundLeft");
    GetObject("GroundRight");
    GetObject("GroundFull");
    GetObject("GroundMid");
    GetObject("GroundMid1_2");
    GetObject("GroundMid2");
    GetObject("GroundMid3");

    CreatePrefabPool("PlatformLeft", 10, -1, environmentNode, "LevelObjects/Prefabs", true);
    CreatePrefabPool("PlatformRight", 10, -1, environmentNode, "LevelObjects/Prefabs", true);
    CreatePrefabPool("PlatformFull", 10, -1, environmentNode, "LevelObjects/Prefabs", true);
    CreatePrefabPool("PlatformMid", 15, -1, environmentNode, "LevelObjects/Prefabs", true);
    CreatePrefabPool("PlatformMid1_2", 15, -1, environmentNode, "LevelObjects/Prefabs", true);
    CreatePrefabPool("PlatformMid2", 15, -1, environmentNode, "LevelObjects/Prefabs", true);
    CreatePrefabPool("PlatformMid3", 15, -1, environmentNode, "LevelObjects/Prefabs", true);
    GetObject("PlatformLeft");
    GetObject("PlatformRight");
    GetObject("PlatformFull");
    GetObject("PlatformMid");
    GetObject("PlatformMid1_2");
    GetObject("PlatformMid2");
    GetObject("PlatformMid3");
    {
      // The pools in these blocks have their active ref count lowered right after creation;
      // DelayInit later raises every pool's count by one. GetObject is called for the ones that
      // are spawned as level objects.
      PrefabPool stockPool = CreatePrefabPool("BBBFireBullet", 30, -1, null, "LevelObjects/Prefabs");
      stockPool.DecreaseActiveRefCount();
      GetObject("BBBFireBullet");
    }
    {
      // Only the pool is made here; no ObjectData is cached for this name.
      PrefabPool stockPool = CreatePrefabPool("BBBEarthDashBall", 1, -1, null, "Prefabs", false);
      stockPool.DecreaseActiveRefCount();
    }
    {
      PrefabPool stockPool = CreatePrefabPool("FangBullet", 30);
      stockPool.DecreaseActiveRefCount();
      GetObject("FangBullet");
    }
    {
      PrefabPool stockPool = CreatePrefabPool("FangDragon", 1);
      stockPool.DecreaseActiveRefCount();
      GetObject("FangDragon");
    }
    {
      PrefabPool stockPool = CreatePrefabPool("LightningBolt", 5, -1, null, "Prefabs", false);
      stockPool.DecreaseActiveRefCount();
    }
    {
      PrefabPool stockPool = CreatePrefabPool("BBBLightningGlow", 1, -1, null, "Prefabs", false);
      stockPool.DecreaseActiveRefCount();
    }
    {
      PrefabPool stockPool = CreatePrefabPool("YayaPunch", 1);
      stockPool.DecreaseActiveRefCount();
      GetObject("YayaPunch");
    }
    {
      PrefabPool stockPool = CreatePrefabPool("Flamethrower", 1);
      stockPool.DecreaseActiveRefCount();
      GetObject("Flamethrower");
    }
    {
      PrefabPool stockPool = CreatePrefabPool("YingAfterImage", 5);
      stockPool.DecreaseActiveRefCount();
      GetObject("YingAfterImage");
      stockPool = CreatePrefabPool("YingPunchLeft", 2, -1, null, "LevelObjects/Prefabs");
      stockPool.DecreaseActiveRefCount();
      GetObject("YingPunchLeft");
      stockPool = CreatePrefabPool("YingPunchRight", 2, -1, null, "LevelObjects/Prefabs");
      stockPool.DecreaseActiveRefCount();
      GetObject("YingPunchRight");
    }
    // Pool sizes, and the extra limit of 6 given for RocketBBB, are passed to PrefabPool
    // unchanged.
    CreatePrefabPool("AirStrikeBomb", 5);
    GetObject("AirStrikeBomb");
    CreatePrefabPool("Wheel", 40);
    CreatePrefabPool("RocketBBB", 35, 6);
    GetObject("Wheel");
    GetObject("WheelBig");
    GetObject("WheelBigStatic");
    GetObject("Rocket");
    {
      // MODEL_LEVEL above zero loads the full prefabs; zero or less loads the variants in the
      // Sequence subfolder. The same check picks the enemy folder below.
      string folderCategory = GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.MODEL_LEVEL) > 0 ? "LevelObjects/Prefabs" : "LevelObjects/Prefabs/Sequence";
      CreatePrefabPool("Rock", 10, -1, environmentNode, folderCategory);
      CreatePrefabPool("Rock2", 10, -1, environmentNode, folderCategory);
      CreatePrefabPool("Rock3", 10, -1, environmentNode, folderCategory);
      CreatePrefabPool("RockLong", 15, -1, environmentNode, folderCategory);
      GetObject("Rock");
      GetObject("Rock2");
      GetObject("Rock3");
      GetObject("RockLong");
    }
    {
      string folderCategory = GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.MODEL_LEVEL) > 0 ? "LevelObjects/Prefabs" : "LevelObjects/Prefabs/Sequence";
      {
        // Each enemy pool gets a reset action from its class. The Adudu pool starts with
        // REGISTER_SPAWN_PER_FRAME instances.
        PrefabPool pool = CreatePrefabPool("Adudu", REGISTER_SPAWN_PER_FRAME, -1, null, folderCategory, false);
        pool.SetResetAction(Alien.ResetPool);
      }
      {
        PrefabPool pool = CreatePrefabPool("Pirate", 10, -1, null, folderCategory, false);
        pool.SetResetAction(Alien.ResetPool);
      }
      {
        PrefabPool pool = CreatePrefabPool("MegaProbe", 2, -1, null, folderCategory, false);
        pool.SetResetAction(Alien.ResetPool);
      }
      {
        PrefabPool pool = CreatePrefabPool("MultiMonster", 10, -1, null, folderCategory, false);
        pool.SetResetAction(MultiMonster.ResetPool);
      }
      {
        PrefabPool pool = CreatePrefabPool("Probe", 2, -1, null, folderCategory, false);
        pool.SetResetAction(Probe.ResetPool);
      }
      GetObject("Adudu");
      GetObject("AduduMoving");
      GetObject("Pirate");
      GetObject("MegaProbe");
      GetObject("MultiMonster");
      GetObject("Probe");
      {
        PrefabPool pool = CreatePrefabPool("UFOExplosion", 1, -1, null, "Prefabs", false);
        pool.SetResetAction(Probe.ResetExplosionPool);
      }
    }

    CreatePrefabPool("Energy", 150, -1, null, "LevelObjects/Prefabs");
    CreatePrefabPool("BigEnergy", 5, -1, null, "LevelObjects/Prefabs");
    GetObject("Energy");
    GetObject("BigEnergy");
    CreatePrefabPool("Bomb", 2);
    GetObject("Bomb");
    CreatePrefabPool("Cage", 1);
    GetObject("Cage");
    CreatePrefabPool("ProbeShip", 1, -1, null, "Prefabs", false);
    // The death, collect and firework effects and the generic particle prefabs are set up only
    // when GAME_EFFECT_LEVEL is above zero; otherwise no pool or cache entry exists for them.
    if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0) {
      {
        PrefabPool pool = CreatePrefabPool("BBBEnemyDeath", 10, -1, null, "Prefabs", false);
        pool.SetResetAction(Adudu.ResetDeathPool);
      }
      {
        PrefabPool pool = CreatePrefabPool("Medal_Collect", 10, -1, null, "Prefabs", false);
        pool.SetResetAction(Medal.ResetPool);
      }
      {
        PrefabPool pool = CreatePrefabPool("Firework", 5, -1, null, "Prefabs", false);
      }
      // GetGenericPrefab only caches PrefabData from the Prefabs folder. No pool is made, so
      // SpawnGameObject instantiates these.
      GetGenericPrefab("DestroyedParticles");
      GetGenericPrefab("PoisonGas");
      GetGenericPrefab("SplashGreen");
      GetGenericPrefab("DustBurstBBB");
      GetGenericPrefab("DustJumpBBB");
      CreatePrefabPool("Transform_FX", 1, -1, null, "Prefabs", false);
    }
    {
      PrefabPool pool = CreatePrefabPool("Flash", 1, -1, null, "Prefabs", false);
      pool.SetResetAction(Player.ResetFlashPool);
    }
    CreatePrefabPool("Dash_FX", 2, -1, null, "Prefabs", false);
    CreatePrefabPool("Shield_FX", 2, -1, null, "Prefabs", false);
    CreatePrefabPool("WheelRightArrow", REGISTER_SPAWN_PER_FRAME, -1, null, "Prefabs", false);
    CreatePrefabPool("RightArrow", REGISTER_SPAWN_PER_FRAME, -1, null, "Prefabs", false);
    CreatePrefabPool("Motobot", 1, -1, null, "Prefabs", false);
    CreatePrefabPool("AirStrikeCaller", 2, -1, null, "LevelObjects/Prefabs", false);
    CreatePrefabPool("FrenzyBooster", 2, -1, null, "LevelObjects/Prefabs", false);
    CreatePrefabPool("Teleporter", 1, -1, null, "LevelObjects/Prefabs", false);

    // Each slot index is the (int) pool type that an ObjectDef names; SpawnLevelObject and
    // SpawnPlayer index this array directly.
    levelObjectPools[0] = new LevelObjectPool<LevelObject>();

    levelObjectPools[2] = new LevelObjectPool<GunBullet>();
    levelObjectPools[3] = new LevelObjectPool<AirStrikeBomb>();
    levelObjectPools[6] = new LevelObjectPool<Explosion>();
    levelObjectPools[7] = new LevelObjectPool<Medal>();
    levelObjectPools[8] = new LevelObjectPool<Rock>();
    levelObjectPools[23] = new LevelObjectPool<Barrel>();
    levelObjectPools[24] = new LevelObjectPool<Wheel>();
    levelObjectPools[43] = new LevelObjectPool<WheelStatic>();
    levelObjectPools[25] = new LevelObjectPool<Cage>();
    levelObjectPools[26] = new LevelObjectPool<Teleporter>();
    levelObjectPools[27] = new LevelObjectPool<Rocket>();
    levelObjectPools[29] = new LevelObjectPool<Magnet>();
    levelObjectPools[30] = new LevelObjectPool<Shield>();
    levelObjectPools[33] = new LevelObjectPool<RocketBooster>();
    levelObjectPools[34] = new LevelObjectPool<AirStrikeCaller>();
    levelObjectPools[35] = new LevelObjectPool<FrenzyBooster>();

    levelObjectPools[44] = new LevelObjectPool<BBBFire>();
    levelObjectPools[45] = new LevelObjectPool<BBBLightning>();
    levelObjectPools[46] = new LevelObjectPool<BBBEarth>();
    levelObjectPools[49] = new LevelObjectPool<Fang>();
    levelObjectPools[50] = new LevelObjectPool<Yaya>();
    levelObjectPools[51] = new LevelObjectPool<Ying>();
    levelObjectPools[54] = new LevelObjectPool<FangDragon>();
    levelObjectPools[56] = new LevelObjectPool<YayaPunch>();
    levelObjectPools[57] = new LevelObjectPool<Flamethrower>();
    levelObjectPools[59] = new LevelObjectPool<YingPunch>();
    levelObjectPools[58] = new LevelObjectPool<YingAfterImage>();
    levelObjectPools[47] = new LevelObjectPool<Adudu>();
    levelObjectPools[48] = new LevelObjectPool<Pirate>();
    levelObjectPools[52] = new LevelObjectPool<MegaProbe>();
    levelObjectPools[53] = new LevelObjectPool<MultiMonster>();
    levelObjectPools[55] = new LevelObjectPool<Probe>();
  }

  /// <summary>
  /// Starts a coroutine that raises each pool's active ref count by one, one pool per frame, in
  /// creation order. With N pools the work is spread over N frames.
  /// </summary>
  public void DelayInit() {
    StartCoroutine(DelayInit_Coroutine());
  }

  private IEnumerator DelayInit_Coroutine() {
    // The count is taken once, so pools created after DelayInit starts are not touched.
    int numPrefabPools = prefabPools.Count;
    for (int i = 0; i < numPrefabPools; i++) {
      PrefabPool pool = prefabPools[i];
      pool.IncreaseActiveRefCount();
      yield return null;
    }
  }

  /// <summary>
  /// Does nothing when the name has no cached prefab or no pool.
  /// </summary>
  public void IncreasePrefabPoolActiveRefCount(string name) {
    PrefabData prefabData = GetPrefabIfExists(name);
    if (prefabData != null) {
      PrefabPool pool = prefabData.pool;
      if (pool != null) {
        pool.IncreaseActiveRefCount();
      }
    }
  }

  public void DecreasePrefabPoolActiveRefCount(string name) {
    PrefabData prefabData = GetPrefabIfExists(name);
    if (prefabData != null) {
      PrefabPool pool = prefabData.pool;
      if (pool != null) {
        pool.DecreaseActiveRefCount();
      }
    }
  }

  /// <summary>
  /// Loads or fetches the PrefabData for name, attaches a new pool to it and records the pool. If
  /// the name already had a pool, it is replaced on the PrefabData but the old one stays in
  /// prefabPools. folder and hasEnvMapper matter only if the name is not cached yet.
  /// </summary>
  private PrefabPool CreatePrefabPool(string name, int initialSize, int maxSize = -1, Transform root = null, string folder = "LevelObjects/Prefabs", bool hasEnvMapper = true) {
    PrefabData prefabData = GetPrefab(name, folder, hasEnvMapper);
    prefabData.pool = new PrefabPool(name, prefabData.prefab, initialSize, maxSize, root, poolObjectLinkManager);
    prefabPools.Add(prefabData.pool);
    return prefabData.pool;
  }

  /// <summary>
  /// BACKGROUND_LEVEL above zero uses Backgrounds, otherwise Backgrounds/Low. The choice is made
  /// once per name, since the result is cached.
  /// </summary>
  public PrefabData GetBackgroundPrefab(string name) {
    string folder = GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.BACKGROUND_LEVEL) > 0 ? "Backgrounds" : "Backgrounds/Low";
    return GetPrefab(name, folder, false);
  }

  public PrefabData GetGenericPrefab(string name) {
    return GetPrefab(name, "Prefabs", false);
  }

  /// <summary>
  /// Cache lookup that never loads; returns null for an unknown name.
  /// </summary>
  private PrefabData GetPrefabIfExists(string name) {
    PrefabData prefabData;
    if (!prefabCache.TryGetValue(name, out prefabData)) {
      prefabData = null;
    }
    return prefabData;
  }

  /// <summary>
  /// Coroutine form of GetPrefab. It loads through Resources.LoadAsync, yielding one frame per poll
  /// until the load is done, then caches the result and writes it into request. A cached name
  /// completes without yielding.
  /// </summary>
  private IEnumerator GetPrefabAsync(string name, ObjectWrapper<PrefabData> request, string folder, bool hasEnvMapper) {
    PrefabData prefabData;
    if (!prefabCache.TryGetValue(name, out prefabData)) {
      prefabData = new PrefabData();
      prefabData.name = name;
      prefabData.folder = folder;
      prefabData.hasEnvMapper = hasEnvMapper;
      if (!hasEnvMapper) {
        prefabData.envFolder = string.Empty;
      } else if (envPrefabNames.BinarySearch(name) >= 0) {
        prefabData.envFolder = envPrefabFolder;
      } else {
        prefabData.envFolder = string.Empty;
      }
      ResourceRequest resourceRequest = Resources.LoadAsync<GameObject>(folder + "/" + (!string.IsNullOrEmpty(prefabData.envFolder) ? (prefabData.envFolder + "/") : string.Empty) + name);
      while (!resourceRequest.isDone) {
        yield return null;
      }
      prefabData.prefab = resourceRequest.asset as GameObject;
      if (prefabData.prefab == null) {
        prefabData.prefab = dummyPrefab;
      }
      prefabCache.Add(name, prefabData);
    }
    request.SetItem(prefabData);
  }

  /// <summary>
  /// Returns the cached PrefabData for name, or loads it. The env folder is used only when
  /// hasEnvMapper is set and the name appears in the loaded environment list; otherwise the prefab
  /// loads from folder/name. A failed load stores dummyPrefab, so the entry is never retried.
  /// </summary>
  public PrefabData GetPrefab(string name, string folder, bool hasEnvMapper) {
    PrefabData prefabData;
    if (!prefabCache.TryGetValue(name, out prefabData)) {
      prefabData = new PrefabData();
      prefabData.name = name;
      prefabData.folder = folder;
      prefabData.hasEnvMapper = hasEnvMapper;
      if (!hasEnvMapper) {
        prefabData.envFolder = string.Empty;
      } else if (envPrefabNames.BinarySearch(name) >= 0) {
        prefabData.envFolder = envPrefabFolder;
      } else {
        prefabData.envFolder = string.Empty;
      }
      prefabData.prefab = Resources.Load<GameObject>(folder + "/" + (!string.IsNullOrEmpty(prefabData.envFolder) ? (prefabData.envFolder + "/") : string.Empty) + name);
      if (prefabData.prefab == null) {
        prefabData.prefab = dummyPrefab;
      }
      prefabCache.Add(name, prefabData);
    }
    return prefabData;
  }

  /// <summary>
  /// Drops the cached entry so the next GetPrefab reloads it. ObjectData entries that already hold
  /// the old PrefabData keep it.
  /// </summary>
  public void ClearPrefabDef(string name) {
    prefabCache.Remove(name);
  }

  /// <summary>
  /// Drops the cached ObjectData so the next GetObject rebuilds it, including its folder choice.
  /// </summary>
  public void ClearObjectDef(string name) {
    objectCache.Remove(name);
  }

  private ObjectData GetObjectIfExists(string name) {
    ObjectData objectData;
    if (!objectCache.TryGetValue(name, out objectData)) {
      objectData = null;
    }
    return objectData;
  }

  /// <summary>
  /// Coroutine form of GetObject, without the folder override; prefabs always come from
  /// LevelObjects/Prefabs. The nested prefab load is driven inline, forwarding its yields, and its
  /// result is read from prefabDataRequest right after it finishes.
  /// </summary>
  private IEnumerator GetObjectAsync(string name, ObjectWrapper<ObjectData> request) {
    ObjectData ret;
    if (!objectCache.TryGetValue(name, out ret)) {
      ret = new ObjectData();
      ResourceRequest resourceRequest = Resources.LoadAsync<ObjectDef>("LevelObjects/" + name);
      while (!resourceRequest.isDone) {
        yield return null;
      }
      ret.definition = resourceRequest.asset as ObjectDef;
      ret.animationExtraInfo = null;
      if (ret.definition != null) {
        IEnumerator e = GetPrefabAsync(ret.definition.prefabPath, prefabDataRequest, "LevelObjects/Prefabs", ret.definition.hasEnvMapper);
        // Stepping the nested enumerator here keeps everything in one coroutine; its result is
        // ready in prefabDataRequest when MoveNext returns false.
        while (e.MoveNext()) {
          yield return e.Current;
        }
        ret.prefabData = prefabDataRequest.GetItem();
        prefabDataRequest.Reset();

        if (!string.IsNullOrEmpty(ret.definition.animationExtraPath)) {
          resourceRequest = Resources.LoadAsync<AnimationExtraInfo>("AnimationExtraInfo/" + ret.definition.animationExtraPath);
          while (!resourceRequest.isDone) {
            yield return null;
          }
          ret.animationExtraInfo = resourceRequest.asset as AnimationExtraInfo;
        }
        ret.minBound = ret.definition.minDisplay;
        ret.maxBound = ret.definition.maxDisplay;
      } else {
        IEnumerator e = GetPrefabAsync(name, prefabDataRequest, "LevelObjects/Prefabs", true);
        while (e.MoveNext()) {
          yield return e.Current;
        }
        ret.prefabData = prefabDataRequest.GetItem();
        prefabDataRequest.Reset();

        ret.minBound = ret.maxBound = Vector2.zero;
        if (ret.prefabData.prefab != null) {
          SpriteRenderer spriteRenderer = ret.prefabData.prefab.GetComponentInChildren<SpriteRenderer>();
          if (spriteRenderer != null) {
            Sprite sprite = spriteRenderer.sprite;
            if (sprite != null) {
              ret.minBound = sprite.bounds.min;
              ret.maxBound = sprite.bounds.max;
            }
          }
        }
      }
      objectCache.Add(name, ret);
    }
    request.SetItem(ret);
  }

  /// <summary>
  /// Builds and caches an object's data. With an ObjectDef at LevelObjects/&lt;name&gt;, the prefab
  /// comes from its prefabPath and the bounds from minDisplay and maxDisplay. Without one, the
  /// prefab is the object's own name and the bounds come from the first child SpriteRenderer's
  /// sprite, or are zero if there is none. overridePrefabFolder replaces LevelObjects/Prefabs only
  /// on this first build.
  /// </summary>
  public ObjectData GetObject(string name, string overridePrefabFolder = null) {
    ObjectData ret;
    if (!objectCache.TryGetValue(name, out ret)) {
      ret = new ObjectData();
      ret.definition = Resources.Load<ObjectDef>("LevelObjects/" + name);
      ret.animationExtraInfo = null;
      if (ret.definition != null) {
        ret.prefabData = GetPrefab(ret.definition.prefabPath, overridePrefabFolder != null ? overridePrefabFolder : "LevelObjects/Prefabs", ret.definition.hasEnvMapper);
        ret.minBound = ret.definition.minDisplay;
        ret.maxBound = ret.definition.maxDisplay;
        if (!string.IsNullOrEmpty(ret.definition.animationExtraPath)) {
          ret.animationExtraInfo = Resources.Load<AnimationExtraInfo>("AnimationExtraInfo/" + ret.definition.animationExtraPath);
        }
      } else {
        ret.prefabData = GetPrefab(name, overridePrefabFolder != null ? overridePrefabFolder : "LevelObjects/Prefabs", true);
        ret.minBound = ret.maxBound = Vector2.zero;
        // After GetPrefab's fallback, prefab is null here only if dummyPrefab itself is null.
        if (ret.prefabData.prefab != null) {
          SpriteRenderer spriteRenderer = ret.prefabData.prefab.GetComponentInChildren<SpriteRenderer>();
          if (spriteRenderer != null) {
            Sprite sprite = spriteRenderer.sprite;
            if (sprite != null) {
              ret.minBound = sprite.bounds.min;
              ret.maxBound = sprite.bounds.max;
            }
          }
        }
      }
      objectCache.Add(name, ret);
    }
    return ret;
  }

  /// <summary>
  /// Queues a spawn record for the object at this transform. The object's bounds are mapped through
  /// TRS to a world-space box, and the record is inserted so preSpawnDataList stays sorted by
  /// minBound.x.
  /// </summary>
  private void RegisterSpawnSync(string name, Vector2 position, float rotation, Vector2 scale, int layer, string[] properties = null) {
    ObjectData objectData = GetObject(name);
    Matrix3x3 transformMatrix = Matrix3x3.TRS(position, rotation, scale);
    Vector2 min = objectData.minBound;
    Vector2 max = objectData.maxBound;
    transformMatrix.TransformBound(ref min, ref max);
    // These names have their left edge pulled 35 units further left, so CheckSpawn reaches them
    // that much sooner than the screen edge alone would.
    if (name.Equals("Rocket") || name.Equals("Wheel") || name.Equals("WheelBig")) {
      min.x -= 35.0f;
    }
    LevelObjectPreSpawnData data = preSpawnDataPool.GetObject();
    data.name = name;
    data.position = position;
    data.rotation = rotation;
    data.scale = scale;
    data.layer = layer;
    data.minBound = min;
    data.maxBound = max;
    data.properties = properties;
    preSpawnDataList.AddToBack(data);
    // Insertion-sort step: later-starting records shift right by one until a record whose
    // minBound.x is not greater than min is found. For keys 1, 4, 9 and a new 5, the 9 moves to
    // the end and the new record lands at index 2, giving 1, 4, 5, 9. An equal key stops the
    // shift, so ties keep registration order.
    int lastPos = preSpawnDataList.Count - 1;
    int pos = lastPos;
    while (pos > 0) {
      LevelObjectPreSpawnData cmpData = preSpawnDataList[pos - 1];
      if (cmpData.minBound.x > min.x) {
        preSpawnDataList[pos--] = cmpData;
      } else {
        break;
      }
    }
    // When nothing moved, AddToBack already placed the record correctly.
    if (pos < lastPos) {
      preSpawnDataList[pos] = data;
    }
  }

  /// <summary>
  /// Coroutine twin of the string overload of RegisterSpawnSync. It loads the object data
  /// asynchronously, then computes bounds and inserts in exactly the same way; keep the two in
  /// step.
  /// </summary>
  private IEnumerator RegisterSpawn(string name, Vector2 position, float rotation, Vector2 scale, int layer, string[] properties = null) {
    IEnumerator e = GetObjectAsync(name, objectDataRequest);
    while (e.MoveNext()) {
      yield return e.Current;
    }
    ObjectData objectData = objectDataRequest.GetItem();
    objectDataRequest.Reset();
    Matrix3x3 transformMatrix = Matrix3x3.TRS(position, rotation, scale);
    Vector2 min = objectData.minBound;
    Vector2 max = objectData.maxBound;
    transformMatrix.TransformBound(ref min, ref max);
    if (name.Equals("Rocket") || name.Equals("Wheel") || name.Equals("WheelBig")) {
      min.x -= 35.0f;
    }
    LevelObjectPreSpawnData data = preSpawnDataPool.GetObject();
    data.name = name;
    data.position = position;
    data.rotation = rotation;
    data.scale = scale;
    data.layer = layer;
    data.minBound = min;
    data.maxBound = max;
    data.properties = properties;
    preSpawnDataList.AddToBack(data);
    int lastPos = preSpawnDataList.Count - 1;
    int pos = lastPos;
    while (pos > 0) {
      LevelObjectPreSpawnData cmpData = preSpawnDataList[pos - 1];
      if (cmpData.minBound.x > min.x) {
        preSpawnDataList[pos--] = cmpData;
      } else {
        break;
      }
    }
    if (pos < lastPos) {
      preSpawnDataList[pos] = data;
    }
  }

  /// <summary>
  /// Registers one section object at offset, after mapping its name. CageOrPowerUp becomes Cage,
  /// destroy obstacles are skipped, and Adudu is replaced by a random static enemy. Any name
  /// containing Ground or Platform becomes a ground run instead of a spawn record. Everything else
  /// is queued with its properties.
  /// </summary>
  private void RegisterSpawnSync(SectionObjectDef sectionObjectDef, Vector2 offset) {
    string name = GetMapName(sectionObjectDef.name);
    Vector2 position = sectionObjectDef.position + offset;
    float rotation = sectionObjectDef.rotation;
    Vector2 scale = sectionObjectDef.scale;
    int layer = sectionObjectDef.layer;
    if (name.Equals("CageOrPowerUp")) {
      name = "Cage";
      RegisterSpawnSync(name, position, rotation, scale, layer);
    } else if (name.Equals("DestroyObstacleSmall") ||
               name.Equals("DestroyObstacleLarge")) {
      return;
    } else if (name.Equals("Adudu")) {
      name = GameUtility.GetRandomStaticEnemy();
      RegisterSpawnSync(name, position, rotation, scale, layer);
    } else if (name.Contains("Ground") || name.Contains("Platform")) {
      int length = 3;
      int bodyType = 0;
      int displayType = 0;
      // ScalePlatform takes its length from properties[0] and a PlatformType name from
      // properties[1]; Int32.Parse and Enum.Parse throw on text that does not parse. HIGH_PLATFORM
      // gives body type 0 and any other type gives 1; LOW_PLATFORM gives display type 1 and any
      // other gives 0.
      if (name.Equals("ScalePlatform")) {
        string[] properties = sectionObjectDef.properties;
        if (properties == null || properties.Length < 2) {
          return;
        }
        length = Int32.Parse(properties[0]);
        PlatformType platformType = (PlatformType)Enum.Parse(typeof(PlatformType), properties[1]);
        bodyType = (platformType == PlatformType.HIGH_PLATFORM) ? 0 : 1;
        displayType = (platformType == PlatformType.LOW_PLATFORM) ? 1 : 0;
      } else {
        SpecificGroundSpawnInfo info;
        if (!specificGroundSpawnInfos.TryGetValue(name, out info)) {
          return;
        }
        length = info.length;
        bodyType = info.bodyType;
        displayType = info.displayType;
        position += info.offset;
      }

      // The run spans left to right at height y. Lengths are whole units, which is why the merge
      // below rounds its delta.
      float left = position.x;
      float right = left + length;
      float y = position.y;
      GroundSpawner groundSpawner = null;
      // Merges into a pending run with the same body type, display type and height whose span
      // overlaps or touches this one within 0.001. Only the right edge grows: a pending run
      // covering 0 to 3 and a new piece from 3 to 5 touch, deltaRight is 2, and the run becomes 0
      // to 5. A piece wholly inside the run adds nothing and is dropped.
      LinkedListNode<GroundSpawner> currentNode = groundSpawnList.First;
      while (currentNode != null) {
        GroundSpawner inListGroundSpawner = currentNode.Value;
        if (inListGroundSpawner.GetBodyType() == bodyType &&
            inListGroundSpawner.GetDisplayType() == displayType &&
            Mathf.Abs(inListGroundSpawner.GetY() - y) < 0.001 &&
            inListGroundSpawner.GetLeft() < right + 0.001f &&
            left < inListGroundSpawner.GetRight() + 0.001f) {
          int deltaRight = Mathf.RoundToInt(right - inListGroundSpawner.GetRight());
          if (deltaRight > 0) {
            inListGroundSpawner.IncreaseLength(deltaRight);
          }
          return;
        }
        currentNode = currentNode.Next;
      }
      // A run that has already spawned can also absorb the piece. If the piece extends it, the run
      // is lengthened, taken off the unspawn list and requeued below, keyed by its old right edge
      // instead of the piece's left edge. If the piece does not extend it, the piece is dropped.
      currentNode = groundUnspawnList.First;
      while (currentNode != null) {
        GroundSpawner inListGroundSpawner = currentNode.Value;
        if (inListGroundSpawner.GetBodyType() == bodyType &&
            inListGroundSpawner.GetDisplayType() == displayType &&
            Mathf.Abs(inListGroundSpawner.GetY() - y) < 0.001 &&
            inListGroundSpawner.GetLeft() < right + 0.001f &&
            left < inListGroundSpawner.GetRight() + 0.001f) {
          int deltaRight = Mathf.RoundToInt(right - inListGroundSpawner.GetRight());
          if (deltaRight > 0) {
            left = inListGroundSpawner.GetRight();
            inListGroundSpawner.IncreaseLength(deltaRight);
            groundUnspawnList.Remove(currentNode);
            groundSpawner = inListGroundSpawner;
            break;
          }
          return;
        }
        currentNode = currentNode.Next;
      }
      if (groundSpawner == null) {
        groundSpawner = new GroundSpawner(position, length, bodyType, displayType);
      }
      // Inserts while keeping groundSpawnList sorted by spawn left bound, scanning back from the
      // end; equal keys go after existing ones.
      currentNode = groundSpawnList.Last;
      while (currentNode != null && currentNode.Value.GetSpawnLeftBound() > left) {
        currentNode = currentNode.Previous;
      }
      if (currentNode == null) {
        groundSpawnList.AddFirst(groundSpawner);
      } else {
        groundSpawnList.AddAfter(currentNode, groundSpawner);
      }
    } else {
      string[] properties = sectionObjectDef.properties;
      // Empty property arrays are passed on as null.
      if (properties.Length == 0) {
        properties = null;
      }
      RegisterSpawnSync(name, position, rotation, scale, layer, properties);
    }
  }

  /// <summary>
  /// Coroutine twin of the section-object RegisterSpawnSync, with identical branching and merging;
  /// only object-data loading and nested registration yield. A change to one must be mirrored in
  /// the other.
  /// </summary>
  private IEnumerator RegisterSpawn(SectionObjectDef sectionObjectDef, Vector2 offset) {
    string name = GetMapName(sectionObjectDef.name);
    Vector2 position = sectionObjectDef.position + offset;
    float rotation = sectionObjectDef.rotation;
    Vector2 scale = sectionObjectDef.scale;
    int layer = sectionObjectDef.layer;
    if (name.Equals("CageOrPowerUp")) {
      name = "Cage";
      IEnumerator e = RegisterSpawn(name, position, rotation, scale, layer);
      while (e.MoveNext()) {
        yield return e.Current;
      }
    } else if (name.Equals("DestroyObstacleSmall") ||
               name.Equals("DestroyObstacleLarge")) {
      yield break;
    } else if (name.Equals("Adudu")) {
      name = GameUtility.GetRandomStaticEnemy();
      IEnumerator e = RegisterSpawn(name, position, rotation, scale, layer);
      while (e.MoveNext()) {
        yield return e.Current;
      }
    } else if (name.Contains("Ground") || name.Contains("Platform")) {
      int length = 3;
      int bodyType = 0;
      int displayType = 0;
      if (name.Equals("ScalePlatform")) {
        string[] properties = sectionObjectDef.properties;
        if (properties == null || properties.Length < 2) {
          yield break;
        }
        length = Int32.Parse(properties[0]);
        PlatformType platformType = (PlatformType)Enum.Parse(typeof(PlatformType), properties[1]);
        bodyType = (platformType == PlatformType.HIGH_PLATFORM) ? 0 : 1;
        displayType = (platformType == PlatformType.LOW_PLATFORM) ? 1 : 0;
      } else {
        SpecificGroundSpawnInfo info;
        if (!specificGroundSpawnInfos.TryGetValue(name, out info)) {
          yield break;
        }
        length = info.length;
        bodyType = info.bodyType;
        displayType = info.displayType;
        position += info.offset;
      }

      float left = position.x;
      float right = left + length;
      float y = position.y;
      GroundSpawner groundSpawner = null;
      LinkedListNode<GroundSpawner> currentNode = groundSpawnList.First;
      while (currentNode != null) {
        GroundSpawner inListGroundSpawner = currentNode.Value;
        if (inListGroundSpawner.GetBodyType() == bodyType &&
            inListGroundSpawner.GetDisplayType() == displayType &&
            Mathf.Abs(inListGroundSpawner.GetY() - y) < 0.001 &&
            inListGroundSpawner.GetLeft() < right + 0.001f &&
            left < inListGroundSpawner.GetRight() + 0.001f) {
          int deltaRight = Mathf.RoundToInt(right - inListGroundSpawner.GetRight());
          if (deltaRight > 0) {
            inListGroundSpawner.IncreaseLength(deltaRight);
          }
          yield break;
        }
        currentNode = currentNode.Next;
      }
      currentNode = groundUnspawnList.First;
      while (currentNode != null) {
        GroundSpawner inListGroundSpawner = currentNode.Value;
        if (inListGroundSpawner.GetBodyType() == bodyType &&
            inListGroundSpawner.GetDisplayType() == displayType &&
            Mathf.Abs(inListGroundSpawner.GetY() - y) < 0.001 &&
            inListGroundSpawner.GetLeft() < right + 0.001f &&
            left < inListGroundSpawner.GetRight() + 0.001f) {
          int deltaRight = Mathf.RoundToInt(right - inListGroundSpawner.GetRight());
          if (deltaRight > 0) {
            left = inListGroundSpawner.GetRight();
            inListGroundSpawner.IncreaseLength(deltaRight);
            groundUnspawnList.Remove(currentNode);
            groundSpawner = inListGroundSpawner;
            break;
          }
          yield break;
        }
        currentNode = currentNode.Next;
      }
      if (groundSpawner == null) {
        groundSpawner = new GroundSpawner(position, length, bodyType, displayType);
      }
      currentNode = groundSpawnList.Last;
      while (currentNode != null && currentNode.Value.GetSpawnLeftBound() > left) {
        currentNode = currentNode.Previous;
      }
      if (currentNode == null) {
        groundSpawnList.AddFirst(groundSpawner);
      } else {
        groundSpawnList.AddAfter(currentNode, groundSpawner);
      }
    } else {
      string[] properties = sectionObjectDef.properties;
      if (properties.Length == 0) {
        properties = null;
      }
      IEnumerator e = RegisterSpawn(name, position, rotation, scale, layer, properties);
      while (e.MoveNext()) {
        yield return e.Current;
      }
    }
  }

  /// <summary>
  /// Queues the section's start and end on the horizontal axis, then registers each of its objects
  /// shifted by offset, all within this call.
  /// </summary>
  public void RegisterSpawnSync(SectionDef sectionDef, Vector2 offset, Action startCallback = null) {
    {
      SectionSpawnInfo sectionInfo;
      // Only offset.x places the section; offset.y affects object positions alone.
      sectionInfo.start = offset.x;
      sectionInfo.end = sectionInfo.start + sectionDef.width;
      sectionInfo.name = sectionDef.name;
      sectionInfo.startCallback = startCallback;
      sectionSpawnList.AddLast(sectionInfo);
    }
    SectionObjectDef[] objectDefs = sectionDef.objects;
    int numObjects = objectDefs.Length;
    for (int i = 0; i < numObjects; i++) {
      SectionObjectDef sceneObjectDef = objectDefs[i];
      RegisterSpawnSync(sceneObjectDef, offset);
    }
  }

  /// <summary>
  /// Coroutine form of section registration. The section info is queued before any yield. Besides
  /// the frames spent loading, one extra frame is yielded after every REGISTER_SPAWN_PER_FRAME
  /// objects; for 45 objects, after the 20th and the 40th.
  /// </summary>
  public IEnumerator RegisterSpawn(SectionDef sectionDef, Vector2 offset, Action startCallback = null) {
    {
      SectionSpawnInfo sectionInfo;
      sectionInfo.start = offset.x;
      sectionInfo.end = sectionInfo.start + sectionDef.width;
      sectionInfo.name = sectionDef.name;
      sectionInfo.startCallback = startCallback;
      sectionSpawnList.AddLast(sectionInfo);
    }
    SectionObjectDef[] objectDefs = sectionDef.objects;
    int numObjects = objectDefs.Length;
    int count = 0;
    for (int i = 0; i < numObjects; i++) {
      SectionObjectDef sceneObjectDef = objectDefs[i];
      IEnumerator e = RegisterSpawn(sceneObjectDef, offset);
      while (e.MoveNext()) {
        yield return e.Current;
      }

      count++;
      if (count % REGISTER_SPAWN_PER_FRAME == 0) {
        count = 0;
        yield return null;
      }
    }
  }

  /// <summary>
  /// Spawns one queued record. A Cage is skipped, not deferred, when no next player GameObject
  /// exists or cages are disabled; its record is still returned to the pool by the caller.
  /// </summary>
  private void Spawn(LevelObjectPreSpawnData data) {
    string name = data.name;
    if (name.Equals("Cage")) {
      if (Game.Instance.GetNextPlayerGameObject() == null || !enableCage) {
        return;
      }
    }
    SpawnLevelObject(name, data.position, data.rotation, data.scale, data.layer, data.properties);
  }

  /// <summary>
  /// Adopts a LevelObject created elsewhere: it gets a link item and is inserted into the static or
  /// dynamic list, with no prefab pool object.
  /// </summary>
  public void ManageLevelObject(LevelObject levelObject) {
    levelObject.SetLinkItem(new LinkManagerItem<LevelObject>(levelObjectLinkManager));
    InsertLevelObjectToList(levelObject);
  }

  /// <summary>
  /// Dynamic objects are appended and unparented. Static objects are inserted by max bound x,
  /// scanning back from the end so equal keys go after, and are parented under the environment
  /// node. Both kinds receive their list node through AddLink and get the pending-unspawn callback.
  /// </summary>
  private void InsertLevelObjectToList(LevelObject levelObject) {
    if (!levelObject.IsStatic()) {
      levelObject.AddLink(dynamicLevelObjects.AddLast(levelObject));
      levelObject.SetParent(null);
    } else {
      float maxBoundX = levelObject.GetMaxBound().x;
      LinkedListNode<LevelObject> currentNode = staticLevelObjects.Last;
      while (currentNode != null) {
        if (currentNode.Value.GetMaxBound().x <= maxBoundX) {
          break;
        }
        currentNode = currentNode.Previous;
      }
      LinkedListNode<LevelObject> node = null;
      if (currentNode == null) {
        node = staticLevelObjects.AddFirst(levelObject);
      } else {
        node = staticLevelObjects.AddAfter(currentNode, levelObject);
      }
      levelObject.AddLink(node);
      levelObject.SetParent(Game.Instance.GetEnvironmentNode());
    }
    levelObject.SetMarkUnspawnCallback(AddToPendingUnspawnList);
  }

  /// <summary>
  /// Per-frame entry point: spawning runs first, then unspawning.
  /// </summary>
  public void Run() {
    CheckSpawn();
    CheckUnspawn();
  }

  /// <summary>
  /// Always instantiates a new background, with no pool; the instance is named "Background" plus
  /// the name.
  /// </summary>
  public Background SpawnBackground(string name) {
    PrefabData prefabData = GetBackgroundPrefab(name);
    GameObject gameObject = GameObject.Instantiate(prefabData.prefab);
    gameObject.name = "Background" + name;
    return gameObject.GetComponent<Background>();
  }

  /// <summary>
  /// GameObjects with a PrefabPoolObjectController are killed through it; all others are destroyed.
  /// </summary>
  public void DestroyGameObject(GameObject gameObject) {
    PrefabPoolObjectController prefabPoolObject = gameObject.GetComponent<PrefabPoolObjectController>();
    if (prefabPoolObject != null) {
      prefabPoolObject.Kill();
    } else {
      Destroy(gameObject);
    }
  }

  /// <summary>
  /// Uses the name's pool when one exists; otherwise it instantiates the cached prefab under
  /// parent. Pooled objects keep whatever name they already have, and their controller is bound to
  /// the pool object.
  /// </summary>
  public GameObject SpawnGameObject(string name, Transform parent = null) {
    PrefabData prefabData = GetGenericPrefab(name);
    if (prefabData.pool == null) {
      GameObject gameObject = GameObject.Instantiate(prefabData.prefab, parent);
      gameObject.name = name;
      return gameObject;
    }
    PrefabPoolObject poolObject = prefabData.pool.GetObject();
    GameObject obj = poolObject.GetGameObject();
    obj.transform.SetParent(parent);
    obj.GetComponent<PrefabPoolObjectController>().SetPoolObject(poolObject);
    return obj;
  }

  /// <summary>
  /// Instantiates the player prefab, picking the full or sprite-only folder by MODEL_LEVEL. Because
  /// ObjectData is cached, the first lookup of the name fixes the folder.
  /// </summary>
  public Player SpawnPlayer(string name, Vector2 position) {
    ObjectData objectData = GetObject(name, GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.MODEL_LEVEL) > 0 ? "LevelObjects/Prefabs/Players" : "LevelObjects/Prefabs/Players/SpriteOnly");
    PrefabData prefabData = objectData.prefabData;
    GameObject gameObject = GameObject.Instantiate(prefabData.prefab);
    gameObject.name = name;
    return SpawnPlayer(name, gameObject, objectData, position);
  }

  public Player SpawnPlayer(string name, GameObject gameObject, Vector2 position) {
    ObjectData objectData = GetObject(name, GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.MODEL_LEVEL) > 0 ? "LevelObjects/Prefabs/Players" : "LevelObjects/Prefabs/Players/SpriteOnly");
    return SpawnPlayer(name, gameObject, objectData, position);
  }

  /// <summary>
  /// Requires an ObjectDef for the name. It takes an object from the pool for the definition's pool
  /// type and returns null if that object is not a Player. Players start at rotation 0, unit scale
  /// and layer 0.
  /// </summary>
  private Player SpawnPlayer(string name, GameObject gameObject, ObjectData objectData, Vector2 position) {
    gameObject.name = name;
    Player player = levelObjectPools[(int)objectData.definition.poolType].GetObject() as Player;
    if (player == null) {
      return null;
    }
    player.Init(gameObject, objectData.definition, objectData.minBound, objectData.maxBound, position, 0f, Vector2.one, 0);
    if (objectData.animationExtraInfo != null) {
      player.InitAnimationExtraInfo(objectData.animationExtraInfo);
    }
    return player;
  }

  public GameObject SpawnPlayerGameObject(string name, Transform parent = null) {
    ObjectData objectData = GetObject(name, GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.MODEL_LEVEL) > 0 ? "LevelObjects/Prefabs/Players" : "LevelObjects/Prefabs/Players/SpriteOnly");
    PrefabData prefabData = objectData.prefabData;
    GameObject gameObject = GameObject.Instantiate(prefabData.prefab, parent);
    gameObject.name = name;
    return gameObject;
  }

  /// <summary>
  /// Plays CageLock on layer 0 of the first child Animator, then runs the character's cage setup
  /// when the GameObject's name is one of those registered in Awake.
  /// </summary>
  public void PlayerCageInit(GameObject gameObject) {
    gameObject.GetComponentInChildren<Animator>().Play("CageLock", 0);
    Action<GameObject> initFunc;
    if (playerCageInitFuncMap.TryGetValue(gameObject.name, out initFunc)) {
      initFunc(gameObject);
    }
  }

  public LevelObject SpawnLevelObject(string name, Vector2 position) {
    return SpawnLevelObject(name, position, 0, Vector2.one, 0);
  }

  public LevelObject SpawnLevelObject(string name, Vector2 position, float rotation, Vector2 scale) {
    return SpawnLevelObject(name, position, rotation, scale, 0);
  }

  /// <summary>
  /// Spawns and registers a level object. Its GameObject comes from the prefab's pool, from a new
  /// instance, or is an empty GameObject when no prefab is set. The LevelObject comes from
  /// levelObjectPools for the definition's pool type. It is initialised, linked to its pool object
  /// in both directions, and inserted into the static or dynamic list.
  /// </summary>
  public LevelObject SpawnLevelObject(string name, Vector2 position, float rotation, Vector2 scale, int layer, string[] properties = null) {
    GameObject gameObject = null;
    ObjectData objectData = GetObject(name);
    PrefabData prefabData = objectData.prefabData;

    PrefabPoolObject poolObject = null;
    if (prefabData.pool != null) {
      poolObject = prefabData.pool.GetObject();
      gameObject = poolObject.GetGameObject();
    } else {
      if (prefabData.prefab == null) {
        gameObject = new GameObject();
      } else {
        gameObject = GameObject.Instantiate(prefabData.prefab);
      }
    }
    if (gameObject == null) {
      return null;
    }
    gameObject.name = name;

    // Without an ObjectDef, the LEVEL_OBJECT pool type is used.
    int poolType = (int)((objectData.definition != null) ? objectData.definition.poolType : LevelObject.PoolType.LEVEL_OBJECT);
    LevelObject levelObject = levelObjectPools[poolType].GetObject();
    levelObject.SetPrefabPoolObject(poolObject);
    levelObject.Init(gameObject, objectData.definition, objectData.minBound, objectData.maxBound, position, rotation, scale, layer, properties);

    if (objectData.animationExtraInfo != null) {
      levelObject.InitAnimationExtraInfo(objectData.animationExtraInfo);
    }

    levelObject.SetLinkItem(new LinkManagerItem<LevelObject>(levelObjectLinkManager));

    if (poolObject != null) {
      poolObject.SetLevelObject(levelObject);
    }

    InsertLevelObjectToList(levelObject);
    return levelObject;
  }

  /// <summary>
  /// Advances any sections the player has reached, then spawns queued records and ground runs whose
  /// left edge is within 5 units past the screen's right edge.
  /// </summary>
  private void CheckSpawn() {
    float screenRight = Game.Instance.GetScreenRight() + 5.0f;
    if (Game.Instance.HasPlayer()) {
      Vector2 playerPosition = Game.Instance.GetPlayerPosition();
      while (sectionSpawnList.Count > 0) {
        SectionSpawnInfo sectionInfo = sectionSpawnList.First.Value;
        // Several sections can start in one frame. Each one re-enables cages, runs its callback
        // and becomes current in turn, so the last one reached wins.
        if (sectionInfo.start <= playerPosition.x) {
          enableCage = true;
          if (sectionInfo.startCallback != null) {
            sectionInfo.startCallback.Invoke();
          }
          sectionSpawnList.RemoveFirst();
          currentSectionName = sectionInfo.name;
        } else {
          break;
        }
      }
    }
    // The queue is sorted by minBound.x, so the first record beyond the threshold ends the scan.
    // With the screen's right edge at 20 the threshold is 25: a record at 23 spawns and one at 26
    // waits. The slot is cleared before removal, and the record is returned to the pool for reuse.
    while (preSpawnDataList.Count > 0) {
      LevelObjectPreSpawnData data = preSpawnDataList[0];
      if (data.minBound.x <= screenRight) {
        Spawn(data);
        preSpawnDataList[0] = null;
        preSpawnDataList.RemoveFromFront();
        preSpawnDataPool.ReturnObject(data);
      } else {
        break;
      }
    }
    // A run whose Spawn succeeds moves to groundUnspawnList. Otherwise its spawn left bound is
    // read again, and the run is bubbled past any later nodes with a smaller bound by swapping
    // node values.
    while (groundSpawnList.Count > 0) {
      LinkedListNode<GroundSpawner> currentNode = groundSpawnList.First;
      GroundSpawner groundSpawner = currentNode.Value;
      if (groundSpawner.GetSpawnLeftBound() > screenRight) {
        break;
      }
      if (groundSpawner.Spawn()) {
        groundSpawnList.RemoveFirst();
        groundUnspawnList.AddLast(groundSpawner);
      } else {
        float currentSpawnLeftBound = groundSpawner.GetSpawnLeftBound();
        LinkedListNode<GroundSpawner> nextNode = currentNode.Next;
        while (nextNode != null && nextNode.Value.GetSpawnLeftBound() < currentSpawnLeftBound) {
          currentNode.Value = nextNode.Value;
          nextNode.Value = groundSpawner;
          currentNode = nextNode;
          nextNode = currentNode.Next;
        }
      }
    }
  }

  /// <summary>
  /// Marks objects that have left the screen, using 10-unit margins on the left and right. It then
  /// unspawns everything queued as pending and drops ground runs whose Unspawn succeeds.
  /// </summary>
  private void CheckUnspawn() {
    float screenLeft = Game.Instance.GetScreenLeft() - 10.0f;
    float screenRight = Game.Instance.GetScreenRight() + 10.0f;
    float screenBottom = Game.Instance.GetScreenBottom();

    {
      // Static objects are sorted by max bound x, so the scan stops at the first one whose right
      // edge is still at or past the left margin. Next is read before MarkUnspawn so the walk does
      // not rely on the current node staying linked.
      LinkedListNode<LevelObject> currentNode = staticLevelObjects.First;
      while (currentNode != null) {
        LinkedListNode<LevelObject> nextNode = currentNode.Next;
        LevelObject staticLevelObject = currentNode.Value;
        if (staticLevelObject.GetMaxBound().x >= screenLeft) {
          break;
        }
        staticLevelObject.MarkUnspawn();
        currentNode = nextNode;
      }
    }
    {
      LinkedListNode<LevelObject> currentNode = dynamicLevelObjects.First;
      while (currentNode != null) {
        LinkedListNode<LevelObject> nextNode = currentNode.Next;
        LevelObject dynamicLevelObject = currentNode.Value;
        // Only objects that opt in through ShouldUnspawnOOB are tested: beyond the right margin,
        // behind the left margin, or wholly below the screen bottom. There is no test against the
        // top of the screen.
        if (dynamicLevelObject.ShouldUnspawnOOB()) {
          Vector2 minBound = dynamicLevelObject.GetMinBound();
          Vector2 maxBound = dynamicLevelObject.GetMaxBound();
          if (minBound.x > screenRight || maxBound.x < screenLeft || maxBound.y < screenBottom) {
            dynamicLevelObject.MarkUnspawn();
          }
        }
        currentNode = nextNode;
      }
    }
    {
      // Unspawn runs here, after both walks, for every object queued since the last pass, whether
      // it was marked above or elsewhere.
      int numPendingUnspawnLevelObjects = pendingUnspawnLevelObjects.Count;
      if (numPendingUnspawnLevelObjects > 0) {
        for (int i = 0; i < numPendingUnspawnLevelObjects; i++) {
          LevelObject levelObject = pendingUnspawnLevelObjects[i];
          levelObject.Unspawn();
        }
        pendingUnspawnLevelObjects.Clear();
      }
    }
    {
      LinkedListNode<GroundSpawner> currentNode = groundUnspawnList.First;
      while (currentNode != null) {
        LinkedListNode<GroundSpawner> nextNode = currentNode.Next;
        GroundSpawner groundSpawner = currentNode.Value;
        // A run leaves the list only when Unspawn reports success; otherwise it is tried again
        // next frame.
        if (groundSpawner.Unspawn()) {
          groundUnspawnList.Remove(currentNode);
        }
        currentNode = nextNode;
      }
    }
  }

  /// <summary>
  /// Clears all spawn state for a new run. Queued records go back to their pool, every live object
  /// and ground run is unspawned, and queued sections are dropped. Caches, prefab pools, name maps,
  /// currentSectionName and enableCage are kept.
  /// </summary>
  public void Reset() {
    // Each slot is cleared before its record goes back to the pool, so the deque holds no
    // reference to a reused record.
    for (int i = 0; i < preSpawnDataList.Count; i++) {
      LevelObjectPreSpawnData data = preSpawnDataList[i];
      preSpawnDataList[i] = null;
      preSpawnDataPool.ReturnObject(data);
    }
    preSpawnDataList.Clear();

    {
      LinkedListNode<LevelObject> currentNode = staticLevelObjects.First;
      while (currentNode != null) {
        LinkedListNode<LevelObject> nextNode = currentNode.Next;
        LevelObject staticLevelObject = currentNode.Value;
        // Every static object is marked and the list is emptied; Unspawn runs later, in the
        // pending-list pass, for whatever was queued.
        staticLevelObject.MarkUnspawn();
        currentNode = nextNode;
      }
      staticLevelObjects.Clear();
    }
    {
      LinkedListNode<LevelObject> currentNode = dynamicLevelObjects.First;
      while (currentNode != null) {
        LinkedListNode<LevelObject> nextNode = currentNode.Next;
        LevelObject dynamicLevelObject = currentNode.Value;
        dynamicLevelObject.MarkUnspawn();
        currentNode = nextNode;
      }
      dynamicLevelObjects.Clear();
    }

    {
      int numPendingUnspawnLevelObjects = pendingUnspawnLevelObjects.Count;
      if (numPendingUnspawnLevelObjects > 0) {
        for (int i = 0; i < numPendingUnspawnLevelObjects; i++) {
          LevelObject levelObject = pendingUnspawnLevelObjects[i];
          levelObject.Unspawn();
        }
        pendingUnspawnLevelObjects.Clear();
      }
    }

    {
      // Pending runs are unspawned whatever their result, and both ground lists are emptied.
      LinkedListNode<GroundSpawner> currentNode = groundSpawnList.First;
      while (currentNode != null) {
        LinkedListNode<GroundSpawner> nextNode = currentNode.Next;
        GroundSpawner groundSpawner = currentNode.Value;
        groundSpawner.Unspawn();
        currentNode = nextNode;
      }
      groundSpawnList.Clear();
      currentNode = groundUnspawnList.First;
      while (currentNode != null) {
        LinkedListNode<GroundSpawner> nextNode = currentNode.Next;
        GroundSpawner groundSpawner = currentNode.Value;
        bool isRemoved = groundSpawner.Unspawn();
        if (!isRemoved) {
          Debug.Log("WTF");
        }
        currentNode = nextNode;
      }
      groundUnspawnList.Clear();
    }
    sectionSpawnList.Clear();
  }
}
