/*
 * Central audio service for the game. It loads clips on demand by pack, reference-counts them in a
 * library keyed by file name, and plays them on pooled or dedicated AudioSources routed through an
 * AudioMixer. Pack definitions loaded in Init map enum-typed requests (UI, enemy, character, game
 * object, environment) to SoundInfo entries. Every typed PlaySFX_ method funnels into PlaySFX,
 * which returns null if the clip is absent or still loading. LateUpdate drives the shared state
 * each frame: it finishes async loads, runs queued music commands one at a time, retries music
 * whose clip was not ready, trims surplus idle channels and mutes looping level sounds while a
 * menu is shown.
 */
using GartaNix;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class SoundMgr : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the component being awakened, so if there is more than one SoundMgr,
    /// Instance refers to the last one awakened.
    /// </summary>
    public static SoundMgr Instance = null;

    /// <summary>
    /// Caches pack definitions by pack name so LoadSoundPack and UnloadSoundPack resolve the same
    /// asset without reloading it.
    /// </summary>
    private Dictionary<string, SoundDataPack> soundDataPackCache;
    /// <summary>
    /// Maps a clip's file name to its clip and reference count. An entry exists from the first
    /// LoadSoundData call, even before its clip has finished loading, and is removed when the count
    /// returns to zero.
    /// </summary>
    private Dictionary<string, SoundData> soundLibrary;
    /// <summary>
    /// Async loads still in flight; UpdateRequestList removes each one as it completes.
    /// </summary>
    private List<SoundDataRequest> soundDataRequestList;
    /// <summary>
    /// Name of a music clip that PlayMusic could not start because its clip was still loading.
    /// LateUpdate retries PlayMusic with it every frame until it starts or the name is cleared, and
    /// the next field does the same for the ambience source.
    /// </summary>
    private string musicDelayName;
    private string musicAMBDelayName;
    /// <summary>
    /// Music commands run strictly in order. LateUpdate advances only the head command and dequeues
    /// it once its Run reports completion, so a fade enqueued before a stop finishes before the
    /// stop runs.
    /// </summary>
    private Queue<SoundCommand> soundCommandQueue;

    public GameObject sfxPrefab;
    /// <summary>
    /// Number of pooled SFX channels created in Init.
    /// </summary>
    public int numberOfDefaultSFX = 8;

    /// <summary>
    /// Seconds during which further ANGRY requests are ignored after one is accepted; counted down
    /// in LateUpdate.
    /// </summary>
    private const float ANGRY_COOLDOWN = 1.5f;
    private float angryTimer;

    public AudioListener listener;
    /// <summary>
    /// Pool of reusable SFX channels; GetFreeSFXChannel grows it when all are busy and LateUpdate
    /// shrinks it back toward eight.
    /// </summary>
    public List<AudioSource> sfxAudioSrcChannel;
    public float sfxVolume;

    public AudioSource musicAudioSrc;
    public AudioSource musicAMBAudioSrc;
    public float musicVolume;

    public AudioSource facialSFX;

    public AudioMixer currentMixer;

    /// <summary>
    /// Dedicated sources for looping level-object sounds, capped at four by PlaySFX and muted by
    /// LateUpdate while a menu is on screen.
    /// </summary>
    public List<AudioSource> m_loopingAudioSource;

    /// <summary>
    /// Creates every collection before anything else can touch them; Init and the PlaySFX methods
    /// assume these exist. The public channel lists are replaced here, so any entries assigned in
    /// the inspector are discarded.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        soundDataPackCache = new Dictionary<string, SoundDataPack>();
        soundDataRequestList = new List<SoundDataRequest>();
        soundLibrary = new Dictionary<string, SoundData>();
        musicDelayName = string.Empty;
        musicAMBDelayName = string.Empty;
        soundCommandQueue = new Queue<SoundCommand>();
        musicName = string.Empty;
        sfxAudioSrcChannel = new List<AudioSource>();
        m_loopingAudioSource = new List<AudioSource>();
    }

    /// <summary>
    /// Library entry: the clip stays null until its async load completes, and refCount counts how
    /// many loaded packs list this file name.
    /// </summary>
    public class SoundData
    {
        public AudioClip clip;
        public int refCount;
    }

    /// <summary>
    /// Pairs a pending Resources.LoadAsync request with the library key it will fill.
    /// </summary>
    public class SoundDataRequest
    {
        public ResourceRequest request;
        public string name;
    }

    /// <summary>
    /// Returns the pack definition from the cache, or loads it from the Resources packs folder and
    /// caches it. Whatever Resources.Load returns is cached as is, so a name with no asset is
    /// looked up only once.
    /// </summary>
    private SoundDataPack GetSoundDataPack(string name)
    {
        SoundDataPack pack;

        if (soundDataPackCache.TryGetValue(name, out pack))
        {
            return pack;
        }

        pack = Resources.Load<SoundDataPack>("Audios/Soundpack/Packs/" + name);
        soundDataPackCache.Add(name, pack);

        return pack;
    }

    /// <summary>
    /// Adds one reference for every name in the pack and starts async loads for names not yet in
    /// the library. The clips are not playable until UpdateRequestList has seen their requests
    /// complete; IsLoadingSound reports when none remain.
    /// </summary>
    public void LoadSoundPack(string name)
    {
        Debug.Log("Load sound pack : " + name);
        SoundDataPack pack = GetSoundDataPack(name);

        string folder = pack.basePath;

        for (int i = 0; i < pack.names.Length; i++)
        {
            LoadSoundData(folder, pack.names[i]);
        }
    }

    /// <summary>
    /// Keys by file name alone, so the same file name listed under two folders shares one entry,
    /// and only the path seen first is loaded. Example: loading pack A, then pack B, where both
    /// list Click, gives one entry with refCount 2 and one load request.
    /// </summary>
    private SoundData LoadSoundData(string folder, string path)
    {
        SoundData soundData;
        var fileName = Path.GetFileName(path);

        if (soundLibrary.TryGetValue(fileName, out soundData))
        {
            soundData.refCount++;
        }
        else
        {
            soundData = new SoundData();
            soundData.clip = null;
            soundData.refCount = 1;
            soundLibrary.Add(fileName, soundData);

            SoundDataRequest req = new SoundDataRequest();
            // The load path combines the Audios folder, the pack's base path and the listed path.
            req.request = Resources.LoadAsync<AudioClip>(Path.Combine("Audios/" + folder, path));
            req.name = fileName;
            soundDataRequestList.Add(req);
        }

        return soundData;
    }

    /// <summary>
    /// Mirrors LoadSoundPack by dropping one reference per listed name; a clip is released only
    /// when no loaded pack still lists it.
    /// </summary>
    public void UnloadSoundPack(string name)
    {
        Debug.Log("Unload sound pack : " + name);
        SoundDataPack pack = GetSoundDataPack(name);

        string folder = pack.basePath;

        for (int i = 0; i < pack.names.Length; i++)
        {
            UnloadSoundData(folder, pack.names[i]);
        }
    }

    public bool IsLoadingSound()
    {
        return soundDataRequestList.Count > 0;
    }

    /// <summary>
    /// Names that are not in the library are ignored, so unloading a pack that was never loaded
    /// changes nothing.
    /// </summary>
    private void UnloadSoundData(string folder, string path)
    {
        SoundData soundData;
        var fileName = Path.GetFileName(path);

        if (!soundLibrary.TryGetValue(fileName, out soundData))
        {
            return;
        }

        soundData.refCount--;
        // When the last reference goes, the entry is removed even if its clip is still loading.
        // UpdateRequestList then finds no entry for the finished request and unloads the asset
        // instead of storing it.
        if (soundData.refCount == 0)
        {
            if (soundData.clip != null)
            {
                soundData.clip.UnloadAudioData();
                Resources.UnloadAsset(soundData.clip);
                soundData.clip = null;
            }

            soundLibrary.Remove(fileName);
        }
    }

    /// <summary>
    /// Compacts the request list in place. Pending requests are copied down to the write index,
    /// finished ones hand their asset to the library entry (or unload it if the entry is gone), and
    /// the tail past the write index is cut off. Example: with requests [done, pending, done],
    /// write ends at 1 and two items are removed.
    /// </summary>
    private void UpdateRequestList()
    {
        var n = soundDataRequestList.Count;
        if (n > 0)
        {
            var write = 0;
            for (int i = 0; i < n; i++)
            {
                var request = soundDataRequestList[i];
                if (request.request.isDone)
                {

                    SoundData soundData;

                    if (!soundLibrary.TryGetValue(request.name, out soundData))
                    {
                        Resources.UnloadAsset(request.request.asset);
                    }
                    else
                    {
                        soundData.clip = request.request.asset as AudioClip;
                    }

                    request.request = null;
                }
                else
                {
                    soundDataRequestList[write++] = soundDataRequestList[i];
                }
            }

            if (write < n)
            {
                soundDataRequestList.RemoveRange(write, n - write);
            }
        }
    }
    /// <summary>
    /// Sets the music source volume directly on its linear scale, on top of the mixer attenuation
    /// that SetVolume applies.
    /// </summary>
    public void SetBGMVolume(float value)
    {
        musicAudioSrc.volume = value;
    }

    /// <summary>
    /// Converts a linear 0..1 slider value to decibels for an exposed mixer parameter, so the name
    /// must match a parameter exposed on currentMixer. Example: 0.5 gives 20 * log10(0.5), about -6
    /// dB, and 1 gives 0 dB. Anything below 0.001 is set to 20 * -4 = -80 dB instead of taking the
    /// log of zero.
    /// </summary>
    public void SetVolume(string name, float value)
    {
        // Music volume is also applied to the music source itself.
        if (name.Equals("MusicVolume"))
        {
            SetBGMVolume(value);
        }

        float volume =
                20f
                * (value < 0.001f ? -4f : Mathf.Log10(value));

        currentMixer.SetFloat(name, volume);
    }

    /// <summary>
    /// Startup sequence: saved volumes are applied to the mixer first, then the default channel
    /// pool is created, the soundpack definitions are loaded into data and the menu packs begin
    /// loading. The PlaySFX_ methods read data, so they must not be called before this runs.
    /// </summary>
    public void Init()
    {
        LoadSave();

        for (int i = 0; i < numberOfDefaultSFX; i++)
        {
            var sfxGO = Instantiate(sfxPrefab, transform, false);
            var sfx = sfxGO.GetComponent<AudioSource>();
            sfxAudioSrcChannel.Add(sfx);
        }

        LoadSoundpackAssets();

        LoadSoundPack("Menu_SFX");
        LoadSoundPack("Menu_BGM");

        // Subscribes to user music status changes, which reach SoundFocusChangeCallback.
        LoopWrapper.Instance.RegisterUserMusicStatusCallback(SoundFocusChangeCallback);
    }

    /// <summary>
    /// Mutes the music source while the flag is true and unmutes it when false; ambience and SFX
    /// are unaffected.
    /// </summary>
    private void SoundFocusChangeCallback(bool isPlaying)
    {
        musicAudioSrc.mute = isPlaying;
    }

    /// <summary>
    /// Name of the music clip PlayMusic last started. StopMusic clears it, and
    /// PlaySharedEnvironmentSound compares against it to skip a request for music already playing.
    /// </summary>
    private string musicName;

    public string GetMusicName()
    {
        return musicName;
    }

    /// <summary>
    /// Fills data with every character and environment soundpack definition found under their
    /// Resources folders, plus one definition each for the shared character, enemy, UI, game object
    /// and shared environment sounds. Replacing data discards earlier definitions, so calling it
    /// again reloads them all.
    /// </summary>
    private void LoadSoundpackAssets()
    {
        data = new SoundDefine.SoundInfoData();

        CharacterSoundpackDef[] characterPackArray = Resources.LoadAll<CharacterSoundpackDef>("Audios/Soundpack/Character");
        for (int i = 0; i < characterPackArray.Length; i++)
        {
            data.characterSoundPacks.Add(characterPackArray[i]);
        }

        EnvironmentSoundpackDef[] environmentSoundpackArray = Resources.LoadAll<EnvironmentSoundpackDef>("Audios/Soundpack/Environment");
        for (int i = 0; i < environmentSoundpackArray.Length; i++)
        {
            data.environmentSoundPacks.Add(environmentSoundpackArray[i]);
        }

        data.characterSharedSoundPack = Resources.Load<CharacterSharedSoundpackDef>("Audios/Soundpack/CharacterSharedSoundpackDef");

        data.enemySoundPack = Resources.Load<EnemySoundpackDef>("Audios/Soundpack/EnemySoundpackDef");

        data.uiSoundPack= Resources.Load<UISoundpackDef>("Audios/Soundpack/UISoundpackDef");

        data.gameObjectSoundPack = Resources.Load<GameObjectSoundpackDef>("Audios/Soundpack/GameObjectSoundpackDef");

        data.environmentSharedSoundPack = Resources.Load<EnvironmentSharedSoundpackDef>("Audios/Soundpack/EnvironmentSharedSoundpackDef");
    }

    /// <summary>
    /// Picks uniformly from the array. Random.Range with int bounds excludes the upper bound, so
    /// any index from 0 to Length-1 can come out. The array must not be empty.
    /// </summary>
    private SoundDefine.SoundInfo GetRandom(SoundDefine.SoundInfo[] array)
    {
        return array[UnityEngine.Random.Range(0, array.Length)];
    }

    /// <summary>
    /// Rerolls until the index differs from exceptSoundIndex, unless the array has a single entry,
    /// then writes the chosen index back so the next call avoids it. Example: with three sounds and
    /// exceptSoundIndex 1, a roll of 1 is redrawn and a roll of 2 is kept and stored.
    /// </summary>
    private SoundDefine.SoundInfo GetRandom(SoundDefine.SoundInfo[] array, ref int exceptSoundIndex)
    {
        int index = UnityEngine.Random.Range(0, array.Length);
        while (index == exceptSoundIndex && array.Length > 1)
        {
            index = UnityEngine.Random.Range(0, array.Length);
        }

        exceptSoundIndex = index;
        return array[index];
    }

    private SoundDefine.SoundInfoData data;

    public GameObjectSoundpackDef GetSoundPackGameObject()
    {
        return data.gameObjectSoundPack;
    }

    /// <summary>
    /// Maps a game-object event to its SoundInfo, picking at random where the pack holds several
    /// variants, and plays it on the SFX group. NONE and unhandled types return null without
    /// playing. EXPLOSION_SLAM borrows the shared character pack's down-attack landing sound.
    /// </summary>
    public AudioSource PlaySFX_GameObject(SoundDefine.GAMEOBJECT type, bool isNew = false, bool isLevelObject = false)
    {
        if (type == SoundDefine.GAMEOBJECT.NONE)
        {
            return null;
        }

        SoundDefine.SoundInfo info;

        info = new SoundDefine.SoundInfo();
        info.name = string.Empty;

        switch (type)
        {
            case SoundDefine.GAMEOBJECT.COLLECTED_MAGNET:
                info = GetSoundPackGameObject().magnetCollected;
                break;

            case SoundDefine.GAMEOBJECT.COLLECTED_ENERGY:
                info = GetRandom(GetSoundPackGameObject().energyCollected);
                break;

            case SoundDefine.GAMEOBJECT.COLLECTED_SHIELD:
                info = GetSoundPackGameObject().shieldCollected;

                break;

            case SoundDefine.GAMEOBJECT.COLLECTED_BIG_ENERGY:
                info = GetRandom(GetSoundPackGameObject().bigEnergyCollected);
                break;

            case SoundDefine.GAMEOBJECT.COLLECTED_AIRSTRIKE:
                info = GetSoundPackGameObject().airstrikeCollected;
                break;

            case SoundDefine.GAMEOBJECT.AIRSTRIKE_FALLING:
                info = GetRandom(GetSoundPackGameObject().airstrikeFalling);
                break;

            case SoundDefine.GAMEOBJECT.COLLECTED_FRENZY:
                info = GetSoundPackGameObject().frenzyCollected;
                break;

            case SoundDefine.GAMEOBJECT.EXPLOSION:
                info = GetRandom(GetSoundPackGameObject().explosion);
                break;

            case SoundDefine.GAMEOBJECT.EXPLOSION_SLAM:
                info = GetSoundPackCharacterShared().downAttackLand;
                break;

            case SoundDefine.GAMEOBJECT.OBSTACLE_FLYING:
                info = GetRandom(GetSoundPackGameObject().obstacleFlying);
                break;

            case SoundDefine.GAMEOBJECT.BOULDER_SMALL_FALL:
                info = GetRandom(GetSoundPackGameObject().boulderSmallFall);
                break;

            case SoundDefine.GAMEOBJECT.BOULDER_SMALL_SCROLL:
                info = GetRandom(GetSoundPackGameObject().boulderSmallScroll);
                break;

            case SoundDefine.GAMEOBJECT.CRATE_EXPLODE:
                info = GetRandom(GetSoundPackGameObject().crateExplode);
                break;

            case SoundDefine.GAMEOBJECT.SANDBAG_EXPLODE:
                info = GetRandom(GetSoundPackGameObject().sandbagExplode);
                break;

            case SoundDefine.GAMEOBJECT.SKULL_EXPLODE:
                info = GetRandom(GetSoundPackGameObject().skullExplode);
                break;

            case SoundDefine.GAMEOBJECT.TREESTUMP_EXPLODE:
                info = GetRandom(GetSoundPackGameObject().treestumpExplode);
                break;

            case SoundDefine.GAMEOBJECT.PROBE_START:
                info = GetSoundPackGameObject().probeStart;
                break;

            case SoundDefine.GAMEOBJECT.PROBE_LOOP:
                info = GetSoundPackGameObject().probeLoop;
                break;

            case SoundDefine.GAMEOBJECT.PROBE_END:
                info = GetSoundPackGameObject().probeEnd;
                break;

            case SoundDefine.GAMEOBJECT.BOULDER_BIG_FALL:
                info = GetRandom(GetSoundPackGameObject().boulderBigFall);
                break;

            case SoundDefine.GAMEOBJECT.BOULDER_BIG_SCROLL_WATER:
                info = GetRandom(GetSoundPackGameObject().boulderBigScrollWater);
                break;

            case SoundDefine.GAMEOBJECT.FIREWORK:
                info = GetSoundPackGameObject().firework;
                break;
            default:
                Debug.LogWarning("This ID is not implemented !!! " + type);
                return null;
        }

        return PlaySFX(info, useMixerGroupName: SoundDefine.GroupName.SFX, isNew: isNew, isLevelObject: isLevelObject);
    }

    public UISoundpackDef GetSoundPackUI()
    {
        return data.uiSoundPack;
    }

    /// <summary>
    /// Fades the given source out over time seconds, then destroys its whole GameObject. Passing
    /// one of the pooled channels would destroy it while it is still listed in the pool.
    /// </summary>
    public void PlayLastBreath(AudioSource audio, float time)
    {
        StartCoroutine(LastBreathCoroutine(audio, time));
    }

    /// <summary>
    /// Scales volume linearly from its starting value to zero, one step per frame. Example: time 2
    /// and a starting volume of 0.8 give 0.4 after one second. A time of zero or less skips the
    /// loop and destroys the object at once.
    /// </summary>
    IEnumerator LastBreathCoroutine(AudioSource audio, float time)
    {
        float counter = time;
        var baseVolume = audio.volume;
        while (counter > 0)
        {
            audio.volume = baseVolume * counter / time;
            counter -= Time.deltaTime;
            yield return 0;
        }

        Destroy(audio.gameObject);
    }

    /// <summary>
    /// Maps a UI event to its SoundInfo and plays it on the SFX group. Unhandled types log a
    /// warning and, like entries with no name, return null.
    /// </summary>
    public AudioSource PlaySFX_UI(SoundDefine.UI type, bool isNew = false, bool isLevelObject = false)
    {
        SoundDefine.SoundInfo info;

        info = new SoundDefine.SoundInfo();
        info.name = string.Empty;

        switch (type)
        {
            case SoundDefine.UI.CLICK_BUTTON:
                info = GetSoundPackUI().buttonClick;
                break;

            case SoundDefine.UI.PAUSE:
                info = GetSoundPackUI().pauseClick;
                break;

            case SoundDefine.UI.UNPAUSE:
                info = GetSoundPackUI().unpauseClick;
                break;

            case SoundDefine.UI.START_AP:
                info = GetSoundPackUI().startActionPhase;
                break;

            case SoundDefine.UI.END_AP:
                info = GetSoundPackUI().endActionPhase;
                break;

            case SoundDefine.UI.COUNTDOWN:
                info = GetSoundPackUI().countDown;
                break;

            case SoundDefine.UI.COUNTDOWN_UNPAUSE:
                info = GetSoundPackUI().countDown_unPause;
                break;

            case SoundDefine.UI.POWERBAR_READY:
                info = GetSoundPackUI().powerbarFull;
                break;

            case SoundDefine.UI.POWERUP_MOTOBOT:
                info = GetSoundPackUI().powerUpMotobot;
                break;

            case SoundDefine.UI.BUY_ITEM:
                info = GetSoundPackUI().buyItem;
                break;

            case SoundDefine.UI.CLAIM:
                info = GetSoundPackUI().claim;
                break;

            case SoundDefine.UI.OBJECTIVE_COMPLETE_IN:
                info = GetSoundPackUI().objectiveCompleteIn;
                break;

            case SoundDefine.UI.OBJECTIVE_COMPLETE_OUT:
                info = GetSoundPackUI().objectiveCompleteOut;
                break;

            case SoundDefine.UI.POPUP:
                info = GetSoundPackUI().popup;
                break;

            case SoundDefine.UI.OBJECTIVE_START_AP:
                info = GetSoundPackUI().objectiveStartAP;
                break;

            case SoundDefine.UI.BACK:
                info = GetSoundPackUI().back;
                break;

            case SoundDefine.UI.CONFIRM:
                info = GetSoundPackUI().confirm;
                break;

            case SoundDefine.UI.RESCUE_BANNER:
                info = GetSoundPackUI().rescueBanner;
                break;

            case SoundDefine.UI.RESCUE_LIGHT:
                info = GetSoundPackUI().rescueLight;
                break;

            case SoundDefine.UI.NEW_RECORD_IN:
                info = GetSoundPackUI().newRecordIn;
                break;

            case SoundDefine.UI.NEW_RECORD_OUT:
                info = GetSoundPackUI().newRecordOut;
                break;

            case SoundDefine.UI.DEBRIEF:
                info = GetSoundPackUI().debrief;
                break;

            case SoundDefine.UI.TUTORIAL_CHECKMARK:
                info = GetSoundPackUI().tutorialCheckmark;
                break;

            case SoundDefine.UI.ERROR:
                info = GetSoundPackUI().error;
                break;

            case SoundDefine.UI.SPLASH:
                info = GetSoundPackUI().splash;
                break;

            default:
                Debug.LogWarning("This ID is not implemented !!! " + type);
                break;
        }

        if (string.IsNullOrEmpty(info.name))
        {
            return null;
        }

        return PlaySFX(info, useMixerGroupName: SoundDefine.GroupName.SFX, isNew: isNew, isLevelObject: isLevelObject);
    }

    public CharacterSharedSoundpackDef GetSoundPackCharacterShared()
    {
        return data.characterSharedSoundPack;
    }

    public EnvironmentSharedSoundpackDef GetSoundPackEnvironmentShared()
    {
        return data.environmentSharedSoundPack;
    }

    /// <summary>
    /// Character-shared sounds always use a pooled SFX channel; only the small down-attack has
    /// random variants.
    /// </summary>
    public AudioSource PlaySFX_CharacterShared(SoundDefine.CHARACTER_SHARED type)
    {
        SoundDefine.SoundInfo info;

        info = new SoundDefine.SoundInfo();
        info.name = string.Empty;

        switch (type)
        {
            case SoundDefine.CHARACTER_SHARED.ENTER_POTAL:
                info = GetSoundPackCharacterShared().enterPortal;
                break;

            case SoundDefine.CHARACTER_SHARED.IMPACT_HIT_OBSTACLE:
                info = GetSoundPackCharacterShared().impactHitObstacle;
                break;

            case SoundDefine.CHARACTER_SHARED.SHIELD_HIT_ENEMY:
                info = GetSoundPackCharacterShared().shieldHitEnemy;
                break;

            case SoundDefine.CHARACTER_SHARED.SHIELD_HIT_OBSTACLE:
                info = GetSoundPackCharacterShared().shieldHitObstacle;
                break;

            case SoundDefine.CHARACTER_SHARED.DOWN_ATTACK_WHOOSE:
                info = GetSoundPackCharacterShared().downAttackWhoosh;
                break;

            case SoundDefine.CHARACTER_SHARED.DOWN_ATTACK_LAND:
                info = GetSoundPackCharacterShared().downAttackLand;
                break;

            case SoundDefine.CHARACTER_SHARED.DOWN_ATTACK_SMALL:
                info = GetRandom(GetSoundPackCharacterShared().downAttackSmall);
                break;

            case SoundDefine.CHARACTER_SHARED.MC_RESCUE:
                info = GetSoundPackCharacterShared().mcRescue;
                break;

            case SoundDefine.CHARACTER_SHARED.ENTER_PORTAL_TRANSITION:
                info = GetSoundPackCharacterShared().enterPortalTransition;
                break;
            default:
                Debug.LogWarning("This ID is not implemented !!! " + type);
                break;
        }

        if (info.name.Equals(string.Empty))
        {
            return null;
        }

        return PlaySFX(info, useMixerGroupName: SoundDefine.GroupName.SFX, isNew: false, isLevelObject: false);
    }

    public EnemySoundpackDef GetSoundPackEnemy()
    {
        return data.enemySoundPack;
    }
    /// <summary>
    /// Shared by all four random enemy death cases, so the index excluded on the next death is the
    /// one picked last, whichever of those enemies it came from.
    /// </summary>
    private int lastDieSoundIndex = -1;

    /// <summary>
    /// Maps an enemy event to its SoundInfo. Death sounds with variants avoid repeating the index
    /// picked for the previous death.
    /// </summary>
    public AudioSource PlaySFX_Enemy(SoundDefine.ENEMY type, bool isNew = false, bool isLevelObject = false)
    {
        SoundDefine.SoundInfo info;

        info = new SoundDefine.SoundInfo();
        info.name = string.Empty;

        switch (type)
        {
            case SoundDefine.ENEMY.ALIEN_DIE:
                info = GetRandom(GetSoundPackEnemy().alienDie, ref lastDieSoundIndex);
                break;

            case SoundDefine.ENEMY.MEGAPROBE_DIE:
                info = GetRandom(GetSoundPackEnemy().megaprobeDie, ref lastDieSoundIndex);
                break;

            case SoundDefine.ENEMY.MINIMONSTER_DIE:
                info = GetRandom(GetSoundPackEnemy().minimonsterDie, ref lastDieSoundIndex);
                break;

            case SoundDefine.ENEMY.PIRATEMINION_DIE:
                info = GetRandom(GetSoundPackEnemy().pirateDie, ref lastDieSoundIndex);
                break;

            case SoundDefine.ENEMY.PROBE_ENEMY_DIE:
                info = GetSoundPackEnemy().probeEnemyDie;
                break;

            case SoundDefine.ENEMY.PROBE_ENEMY_LOOP:
                info = GetSoundPackEnemy().probeEnemyLoop;
                break;
            default:
                Debug.LogWarning("This ID is not implemented !!! " + type);
                break;
        }

        if (info.name.Equals(string.Empty))
        {
            return null;
        }

        return PlaySFX(info, useMixerGroupName: SoundDefine.GroupName.SFX, isNew: isNew, isLevelObject: isLevelObject);
    }

    /// <summary>
    /// Finds an environment pack by its m_name and falls back, with a warning, to the one named
    /// desert. If that is also absent, the result is null.
    /// </summary>
    public EnvironmentSoundpackDef GetSoundPackEnviroment(string name)
    {
        EnvironmentSoundpackDef pack = data.environmentSoundPacks.Find(x => { return x.m_name == name; });
        if (pack == null)
        {
            Debug.LogWarning("SoundLog: Can't find the Soundpack for " + name + " , use default!!!");
            return data.environmentSoundPacks.Find(x => { return x.m_name == "desert"; });
        }

        return pack;
    }

    /// <summary>
    /// Set by SetBackgroundMusicPack. PlaySFX_Character, PlaySFX_Environment and
    /// PlayEnvironmentSound read it, so it must be set before they are called.
    /// </summary>
    private EnvironmentSoundpackDef currentEnvironmentPack;

    public EnvironmentSoundpackDef GetSoundPackEnviroment()
    {
        return currentEnvironmentPack;
    }

    /// <summary>
    /// Crate explosions come from the game object pack regardless of environment; the other cases
    /// come from the current environment pack.
    /// </summary>
    public AudioSource PlaySFX_Environment(SoundDefine.ENVIRONMENT type)
    {
        SoundDefine.SoundInfo info;

        info = new SoundDefine.SoundInfo();
        info.name = string.Empty;

        switch (type)
        {
            case SoundDefine.ENVIRONMENT.CRATE_EXPLODE:
                info = GetRandom(GetSoundPackGameObject().crateExplode);
                break;

            case SoundDefine.ENVIRONMENT.SPECIAL_CRATE_EXPLODE:
                info = GetRandom(currentEnvironmentPack.crateSpecialExplode);
                break;

            case SoundDefine.ENVIRONMENT.FALL_HOLE:
                info = currentEnvironmentPack.playerFallHole;
                break;

            case SoundDefine.ENVIRONMENT.LANDING:
                info = currentEnvironmentPack.mcLanding;
                break;

            default:
                Debug.LogWarning("This ID is not implemented !!! " + type);
                break;
        }

        if (info.name.Equals(string.Empty))
        {
            return null;
        }

        return PlaySFX(info, useMixerGroupName: SoundDefine.GroupName.SFX, isNew: false, isLevelObject: false);
    }

    /// <summary>
    /// Looks up a character pack by m_name and falls back, with a warning, to the one named
    /// Commando.
    /// </summary>
    public CharacterSoundpackDef GetSoundPackCharacter(string soundPackName)
    {
        CharacterSoundpackDef pack = data.characterSoundPacks.Find(x => { return x.m_name == soundPackName; });

        if (pack != null)
        {
            return pack;
        }

        Debug.LogWarning("SoundLog: Use default Character soundpack!!!");

        return data.characterSoundPacks.Find(x => { return x.m_name == "Commando"; }); ;
    }

    public AudioSource PlaySFX_Character(SoundDefine.CHARACTER type, string characterName)
    {
        var soundpack = GetSoundPackCharacter(characterName);

        return PlaySFX_Character(type, soundpack);
    }

    /// <summary>
    /// Resolves a character event against the given pack and picks the mixer route. Die, laugh,
    /// angry and surprise use the Facial route, which plays on the single facialSFX source. The
    /// current environment pack's type is read for every event, not only footsteps.
    /// </summary>
    public AudioSource PlaySFX_Character(SoundDefine.CHARACTER type, CharacterSoundpackDef soundpack)
    {
        SoundDefine.SoundInfo info;

        info = new SoundDefine.SoundInfo();
        info.name = string.Empty;

        SoundDefine.GroupName groupName = SoundDefine.GroupName.SFX;
        SoundDefine.ENVIRONMENT_TYPE characterEnvironmentType = GetSoundPackEnviroment().type;

        switch (type)
        {
            case SoundDefine.CHARACTER.FOOTSTEP:
                // Footsteps depend on the current environment type. NONE, or any type not listed,
                // leaves the name empty, so nothing plays.
                switch (characterEnvironmentType)
                {
                    case SoundDefine.ENVIRONMENT_TYPE.DESERT:
                        info = GetRandom(soundpack.footStep_desert);
                        break;
                    case SoundDefine.ENVIRONMENT_TYPE.JUNGLE:
                        info = GetRandom(soundpack.footStep_jungle);
                        break;
                    case SoundDefine.ENVIRONMENT_TYPE.SPACESHIP:
                        info = GetRandom(soundpack.footStep_spaceship);
                        break;
                    case SoundDefine.ENVIRONMENT_TYPE.NONE:
                        Debug.Log("Can't find the environment type " + characterEnvironmentType);
                        break;
                }

                break;

            case SoundDefine.CHARACTER.SHOOT:
                info = GetRandom(soundpack.shoot);
                break;

            case SoundDefine.CHARACTER.WEAPON_HIT_OBSTACLE:
                info = soundpack.impactWeaponHitObstacle;
                break;

            case SoundDefine.CHARACTER.JUMP:
                info = soundpack.jump;
                break;

            case SoundDefine.CHARACTER.DOUBLE_JUMP:
                info = soundpack.doubleJump;
                break;

            case SoundDefine.CHARACTER.DIE:
                info = soundpack.die;
                groupName = SoundDefine.GroupName.Facial;
                break;

            case SoundDefine.CHARACTER.REVIVE:
                info = soundpack.revive;
                break;

            case SoundDefine.CHARACTER.DASH:
                info = soundpack.dash;
                break;

            case SoundDefine.CHARACTER.LAUGH:
                info = GetRandom(soundpack.laugh);
                groupName = SoundDefine.GroupName.Facial;
                break;

            case SoundDefine.CHARACTER.ANGRY:

                // While the cooldown runs, ANGRY requests return null without playing.
                if (angryTimer > 0)
                {
                    return null;
                }

                info = GetRandom(soundpack.angry);
                groupName = SoundDefine.GroupName.Facial;

                // The cooldown starts only if the chosen clip has a library entry, so a request
                // for a sound that is not loaded does not block the next one; a clip that is still
                // loading does start it.
                if (soundLibrary.TryGetValue(info.name, out SoundData soundData))
                {
                    angryTimer = ANGRY_COOLDOWN;
                }

                break;

            case SoundDefine.CHARACTER.SUPRISE:
                info = soundpack.surprise;
                groupName = SoundDefine.GroupName.Facial;
                break;
            default:
                Debug.LogWarning("This ID is not implemented !!! " + type);
                break;
        }

        if (info.name.Equals(string.Empty))
        {
            return null;
        }

        return PlaySFX(info, useMixerGroupName: groupName, isNew: false, isLevelObject: false);
    }

    /// <summary>
    /// Number of music commands still waiting or running.
    /// </summary>
    public int GetSoundCommandLength()
    {
        return soundCommandQueue.Count;
    }

    /// <summary>
    /// Per-frame driver. Unscaled time is used, so the angry cooldown counts down and the music
    /// commands receive elapsed time even while the game's time scale is zero.
    /// </summary>
    private void LateUpdate()
    {
        float deltaTime = Time.unscaledDeltaTime;

        if (angryTimer > 0)
        {
            angryTimer -= deltaTime;
        }

        // Finishing loads before the music retries below lets a clip completed this frame start
        // playing in the same frame.
        UpdateRequestList();

        // Only the head command runs each frame; the next one starts on the frame after this one
        // finishes.
        if (soundCommandQueue.Count > 0)
        {
            var queue = soundCommandQueue.Peek();
            if (queue.Run(deltaTime))
            {
                soundCommandQueue.Dequeue();
            }
        }

        // Retries music that was waiting on its clip. PlayMusic clears the name once the music
        // plays or once the entry is gone.
        if (!string.IsNullOrEmpty(musicDelayName))
        {
            PlayMusic(musicDelayName);
        }

        if (!string.IsNullOrEmpty(musicAMBDelayName))
        {
            PlayMusicAMB(musicAMBDelayName);
        }

        //Cleaner
        if (sfxAudioSrcChannel.Count > 8)
        {
            // Once the pool holds more than eight channels, at most one idle channel is destroyed
            // per frame. A burst that grew the pool to twelve therefore shrinks back over at least
            // four frames.
            var trash = sfxAudioSrcChannel.Find(x => { return !x.isPlaying; });
            if (trash != null)
            {
                sfxAudioSrcChannel.Remove(trash);
                Destroy(trash.gameObject);
            }
        }

        if (m_loopingAudioSource.Count > 0)
        {
            // Destroyed sources compare equal to null under Unity's overloaded equality, so this
            // drops looping sources whose objects were destroyed elsewhere before the rest are
            // muted or unmuted.
            m_loopingAudioSource.RemoveAll(item => item == null);
            // Mute state follows the menu every frame, so looping level sounds resume as soon as
            // the menu closes.
            if (UIManager.Instance.IsMenuOnScreen())
            {
                var count = m_loopingAudioSource.Count;
                for (int i = 0; i < count; ++i)
                {
                    m_loopingAudioSource[i].mute = true;
                }
            }
            else
            {
                var count = m_loopingAudioSource.Count;
                for (int i = 0; i < count; ++i)
                {
                    m_loopingAudioSource[i].mute = false;
                }
            }
        }
    }

    /// <summary>
    /// Returns the first idle pooled channel, or instantiates a new one and adds it to the pool
    /// when every channel is playing.
    /// </summary>
    private AudioSource GetFreeSFXChannel()
    {
        var audio = sfxAudioSrcChannel.Find(x => { return !x.isPlaying; });
        if (audio == null)
        {
            var sfxGO = Instantiate(sfxPrefab, transform, false);
            audio = sfxGO.GetComponent<AudioSource>();
            sfxAudioSrcChannel.Add(audio);
        }

        return audio;
    }

    /// <summary>
    /// Creates a channel outside the pool. GetFreeSFXChannel never reuses it and the LateUpdate
    /// trimming never removes it, so the caller owns its lifetime.
    /// </summary>
    private AudioSource GetNewSFXChannel()
    {
        var sfxGO = Instantiate(sfxPrefab, transform, false);
        return sfxGO.GetComponent<AudioSource>();
    }

    /// <summary>
    /// Common playback path for every typed PlaySFX_ method. It returns null if the name is not in
    /// the library or its clip is still loading, then chooses a source: facialSFX for the Facial
    /// route, a new unpooled channel when isNew is set (tracked as a looping level source if
    /// isLevelObject, up to four), or otherwise a free pooled channel.
    /// </summary>
    public AudioSource PlaySFX(SoundDefine.SoundInfo soundID, SoundDefine.GroupName useMixerGroupName = SoundDefine.GroupName.SFX, bool isNew = false, bool isLevelObject = false)
    {
        if (!soundLibrary.TryGetValue(soundID.name, out SoundData soundData))
        {
            Debug.LogWarning("Sound not found : " + soundID.name);
            return null;
        }

        AudioClip clip = soundData.clip;

        if (clip == null)
        {
            Debug.LogWarning("Sound doesn't loaded : " + soundID.name);
            return null;
        }

        AudioSource aud;
        if (useMixerGroupName == SoundDefine.GroupName.Facial)
        {
            aud = facialSFX;

            // A facial sound already playing with the same clip name is left running and returned
            // instead of restarting.
            if (facialSFX.isPlaying && facialSFX.clip != null && facialSFX.clip.name.Equals(soundID.name))
            {
                return aud;
            }
        }
        else if (isNew)
        {
            if (isLevelObject)
            {
                // A fifth level-object source is refused, returning null.
                if (m_loopingAudioSource.Count < 4)
                {
                    aud = GetNewSFXChannel();
                    m_loopingAudioSource.Add(aud);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                aud = GetNewSFXChannel();
            }
        }
        else
        {
            aud = GetFreeSFXChannel();
        }

        // Only UseMusicMixer routes to the Music group; every other route, Facial included, uses
        // the first group matching SFX.
        if (useMixerGroupName == SoundDefine.GroupName.UseMusicMixer)
        {
            aud.outputAudioMixerGroup = currentMixer.FindMatchingGroups("Music")[0];
        }
        else
        {
            aud.outputAudioMixerGroup = currentMixer.FindMatchingGroups("SFX")[0];
        }

        // Pooled channels keep the settings of their last sound, so pan, volume, loop and pitch
        // are reset on each play.
        aud.panStereo = 0;
        aud.volume = 1;
        aud.loop = soundID.loop;

        if (soundID.pitch)
        {
            // Random pitch within six percent of normal, so repeated sounds vary.
            aud.pitch = UnityEngine.Random.Range(0.94f, 1.06f);
        }
        else
        {
            aud.pitch = 1f;
        }

        aud.clip = clip;
        aud.Play();

        return aud;
    }

    /// <summary>
    /// Plays one entry chosen at random from the array on a pooled channel.
    /// </summary>
    public AudioSource PlaySFX(SoundDefine.SoundInfo[] soundIDArray, SoundDefine.GroupName useMixerGroupName = SoundDefine.GroupName.SFX)
    {
        int index = UnityEngine.Random.Range(0, soundIDArray.Length);

        return PlaySFX(soundIDArray[index], useMixerGroupName: useMixerGroupName);
    }

    /// <summary>
    /// Leaves the track running if the same clip is already playing. If the name is unknown it
    /// gives up. If the entry exists but its clip is still loading, it stores the name so
    /// LateUpdate calls this again each frame until the clip arrives.
    /// </summary>
    public void PlayMusic(string musicName)
    {
        if (musicAudioSrc.clip != null && musicAudioSrc.isPlaying && musicName.Equals(musicAudioSrc.clip.name))
        {
            musicDelayName = string.Empty;
            return;
        }

        if (!soundLibrary.TryGetValue(musicName, out SoundData soundData))
        {
            Debug.LogWarning("Music not found : " + musicName);
            musicDelayName = string.Empty;
            return;
        }

        AudioClip clip = soundData.clip;

        if (clip == null)
        {
            Debug.LogWarning("Music delay : " + musicName);
            musicDelayName = musicName;
            return;
        }

        // musicName is updated only when playback actually starts.
        this.musicName = musicName;
        musicDelayName = string.Empty;

        musicAudioSrc.clip = clip;

        musicAudioSrc.loop = true;
        musicAudioSrc.Play();
    }

    /// <summary>
    /// Plays a sound through the SFX path, reroutes it to the Music group and takes it out of the
    /// pool so it is not handed out again. The sound must be loaded, because PlaySFX returns null
    /// otherwise.
    /// </summary>
    public void PlayMusicTest(SoundDefine.SoundInfo info)
    {
        var audio = PlaySFX(info);
        audio.outputAudioMixerGroup = currentMixer.FindMatchingGroups("Music")[0];
        sfxAudioSrcChannel.Remove(audio);
        audio.gameObject.AddComponent<AutoDestroy>().TimeToDestroy = audio.clip.length;
    }

    /// <summary>
    /// Clears the pending retry and the clip, and resets musicName so the same track can be
    /// requested again.
    /// </summary>
    public void StopMusic()
    {
        musicName = string.Empty;
        musicDelayName = string.Empty;
        musicAudioSrc.clip = null;
    }

    /// <summary>
    /// Same flow as PlayMusic, but for the ambience source, and it does not update musicName.
    /// </summary>
    public void PlayMusicAMB(string ambName)
    {
        if (musicAMBAudioSrc.clip != null && musicAMBAudioSrc.isPlaying && ambName.Equals(musicAMBAudioSrc.clip.name))
        {
            musicAMBDelayName = string.Empty;
            return;
        }

        if (!soundLibrary.TryGetValue(ambName, out SoundData soundData))
        {
            Debug.LogWarning("Music not found : " + ambName);
            musicAMBDelayName = string.Empty;
            return;
        }

        AudioClip clip = soundData.clip;

        if (clip == null)
        {
            Debug.LogWarning("Music delay : " + ambName);
            musicAMBDelayName = ambName;
            return;
        }

        this.musicAMBDelayName = string.Empty;
        musicAMBAudioSrc.clip = clip;

        musicAMBAudioSrc.loop = true;
        musicAMBAudioSrc.Play();
    }

    public void StopMusicAMB()
    {
        musicAMBDelayName = string.Empty;
        musicAMBAudioSrc.clip = null;
    }

    /// <summary>
    /// Selects the environment pack by name, with the desert fallback, for later environment music,
    /// ambience and character sounds.
    /// </summary>
    public void SetBackgroundMusicPack(string environmentName)
    {
        currentEnvironmentPack = GetSoundPackEnviroment(environmentName);
    }
    /// <summary>
    /// Queues a play command for the chosen shared track followed by a fade-in, unless that track
    /// is already the current music. Helicopter and story tracks, or any track when no environment
    /// pack is set, play without ambience. Otherwise ambience from the current pack is added unless
    /// the MUSIC_LEVEL option is zero or below.
    /// </summary>
    public void PlaySharedEnvironmentSound(SoundDefine.ENVIRONMENT_SHARED type, float time = 0.25f)
    {
        // Stays null for a type not listed in the switch.
        string name = null;

        switch (type)
        {
            case SoundDefine.ENVIRONMENT_SHARED.HELICOPTER:
                name = GetSoundPackEnvironmentShared().helicopter.name;
                break;
            case SoundDefine.ENVIRONMENT_SHARED.MAIN_MENU:
                name = GetSoundPackEnvironmentShared().mainmenu.name;
                break;
            case SoundDefine.ENVIRONMENT_SHARED.STORY_BGM:
                name = GetSoundPackEnvironmentShared().story.name;
                break;
        }

        //Skip if the sound name has been playing
        //Work arround for Play the stop sound but it can't play because of fading current sound
        if (string.Equals(name, musicName))
        {
            return;
        }

        PlayEnvironmentSoundCommand queue;

        if (type == SoundDefine.ENVIRONMENT_SHARED.HELICOPTER || currentEnvironmentPack == null ||
            type == SoundDefine.ENVIRONMENT_SHARED.STORY_BGM)
        {
            queue = new PlayEnvironmentSoundCommand(name);
        }
        else
        {
            bool isMute = GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.MUSIC_LEVEL) <= 0;
            queue = new PlayEnvironmentSoundCommand(name, isMute ? null : currentEnvironmentPack.ambience.name);
        }

        soundCommandQueue.Enqueue(queue);

        FadeInEnvironmentSound(time);
    }

    /// <summary>
    /// Queues the current environment pack's music, with its ambience unless the MUSIC_LEVEL option
    /// is zero or below, then a fade-in over fadeInTime seconds.
    /// </summary>
    public void PlayEnvironmentSound(float fadeInTime = 1.5f)
    {
        bool isMute = GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.MUSIC_LEVEL) <= 0;

        PlayEnvironmentSoundCommand queue = new PlayEnvironmentSoundCommand(currentEnvironmentPack.music.name, isMute ? null : currentEnvironmentPack.ambience.name);
        soundCommandQueue.Enqueue(queue);
        FadeInEnvironmentSound(fadeInTime);
    }

    /// <summary>
    /// Enqueues the fade-out before the stop, so the stop only runs once the fade command reports
    /// it has finished.
    /// </summary>
    public void StopEnvironmentSound(float time = 1.5f)
    {
        FadeOutEnvironmentSound(time);
        StopEnvironmentSoundCommand queue = new StopEnvironmentSoundCommand();
        soundCommandQueue.Enqueue(queue);
    }

    /// <summary>
    /// Only queues the fade; it runs after every command already in the queue.
    /// </summary>
    public void FadeInEnvironmentSound(float time = 1.5f)
    {
        FadeInEnvironmentSoundCommand queue = new FadeInEnvironmentSoundCommand(time);
        soundCommandQueue.Enqueue(queue);
    }

    public void FadeOutEnvironmentSound(float time = 1.5f)
    {
        FadeOutEnvironmentSoundCommand queue = new FadeOutEnvironmentSoundCommand(time);
        soundCommandQueue.Enqueue(queue);
    }

    /// <summary>
    /// One slider drives both the SFX and Ambience mixer parameters. The value is saved to
    /// PlayerPrefs and reapplied by LoadSave on the next Init.
    /// </summary>
    public void OnChangedSFXVolume(float volumeValue)
    {
        sfxVolume = volumeValue;
        SetVolume("SFXVolume", volumeValue);
        SetVolume("AmbienceVolume", volumeValue);
        PlayerPrefs.SetFloat("SFXVolume", sfxVolume);
    }

    /// <summary>
    /// Saves the music slider value; SetVolume also applies it to the music source directly.
    /// </summary>
    public void OnChangedMusicVolume(float volumeValue)
    {
        musicVolume = volumeValue;
        SetVolume("MusicVolume", volumeValue);
        PlayerPrefs.SetFloat("MusicVolume", musicVolume);
    }

    /// <summary>
    /// Muting sets the master parameter to -80 dB and unmuting sets it to 0 dB; the state is not
    /// saved.
    /// </summary>
    public void SetMute(bool isMute = true)
    {
        SetVolume("MasterVolume", isMute ? 0f : 1f);
    }

    /// <summary>
    /// Reads the saved slider values, defaulting to 1 (0 dB), and applies them to the mixer.
    /// Ambience follows the SFX value, as in OnChangedSFXVolume.
    /// </summary>
    private void LoadSave()
    {
        // Load
        sfxVolume = PlayerPrefs.GetFloat("SFXVolume", 1f);
        musicVolume = PlayerPrefs.GetFloat("MusicVolume", 1f);

        // Set
        SetVolume("MusicVolume", musicVolume);
        SetVolume("SFXVolume", sfxVolume);
        SetVolume("AmbienceVolume", sfxVolume);
    }
}
