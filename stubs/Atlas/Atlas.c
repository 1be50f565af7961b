/* Stands in for the native online library "Atlas" (libAtlas.so): bridge lifecycle, CRM pointcuts and config, GLAds. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* ResponseValue and BridgeStatus, as in stubs/Atlas/Bridge.Types.cs */
enum { SUCCESS = 0, BRIDGE_NOT_CREATED = 1, CALLBACK_IS_NULL = 2, CALLBACK_SAVED = 3 };
enum { CREATED = 1, INITIALIZED = 2, PAUSED = 4, ONLINE = 8 };
/* CRM.ActionType values the stand-in sends */
enum { CRM_LISTNER_INITIALIZE_CRM = 19, CRM_ACTION_GLADS_BANNER = 20, CRM_ACTION_GLADS_INTERSTITIAL = 21 };

typedef void (*log_cb)(const char *msg);
typedef void (*init_cb)(const char *message);
typedef void (*music_cb)(int isPlaying);
typedef int (*pointcut_cb)(int actionType, int result, const char *jsondata);
typedef void (*config_cb)(void);
typedef void (*int_cb)(int value);
typedef void (*void_cb)(void);

static int s_status;
static int s_refreshPending;
static log_cb s_log;
static music_cb s_music;
static pointcut_cb s_pointcut;
static config_cb s_config;

/* An environment variable's number, 0 when unset. */
static int setting(const char *name)
{
    const char *value = getenv(name);
    return value ? atoi(value) : 0;
}

static int saved(void)
{
    return (s_status & CREATED) ? SUCCESS : BRIDGE_NOT_CREATED;
}

int ATLAS_CreateFromJson(const char *settings)
{
    /* The network is up from the start, unless GAME_OFFLINE says it is down. */
    s_status = setting("GAME_OFFLINE") ? CREATED : CREATED | ONLINE;
    if (s_log)
        s_log("Atlas stand-in created");
    return SUCCESS;
}

int ATLAS_InitializeBridge(init_cb cb)
{
    s_status |= INITIALIZED;
    cb("initialized");
    if (s_music)
        s_music(0);
    if (s_pointcut)
        s_pointcut(CRM_LISTNER_INITIALIZE_CRM, 1, "{}");
    /* The first CRM config arrives on the next update. */
    s_refreshPending = 1;
    return SUCCESS;
}

void ATLAS_Update(unsigned int dt)
{
    if (s_refreshPending && s_config && (s_status & INITIALIZED))
    {
        s_refreshPending = 0;
        s_config();
    }
}

int ATLAS_GetStatus(void) { return s_status; }
int ATLAS_Pause(void) { s_status |= PAUSED; return SUCCESS; }
int ATLAS_Resume(void) { s_status &= ~PAUSED; return SUCCESS; }

int ATLAS_Destroy(void)
{
    s_status = 0;
    s_pointcut = NULL;
    s_config = NULL;
    s_music = NULL;
    return SUCCESS;
}

void ATLAS_EnableCustomLogs(log_cb cb) { s_log = cb; }
void ATLAS_DisableCustomLogs(void) { s_log = NULL; }
/* The stand-in reads no streaming assets, so it keeps no reader. */
int ATLAS_RegisterReadStreamingAssetCallback(void *cb) { return saved(); }
void ATLAS_RegisterUserMusicStatusChanged(music_cb cb) { s_music = cb; }
int ATLAS_RegisterTriggerPointcutCallback(pointcut_cb cb) { s_pointcut = cb; return saved(); }
int ATLAS_RegisterConfigRefreshedCallback(config_cb cb) { s_config = cb; return saved(); }

/* Nothing is stored by the stand-in, so the data path and language are taken and not kept. */
int ATLAS_SetApplicationDataPath(const char *path) { return SUCCESS; }
int ATLAS_SetGameLanguage(const char *isoCode) { return SUCCESS; }

void ATLAS_ShowCannotGoBack(void) { fprintf(stderr, "[Atlas] cannot go back\n"); }
int ATLAS_IsUserMusicIsPlaying(void) { return 0; }
int ATLAS_CanUseSystemRateGameFunction(void) { return 1; }

/* The Ixtarex shop's download link is GAME_SHOP_LINK, else empty; the beta shop has the same link. */
static const char *shop_link(void)
{
    const char *link = getenv("GAME_SHOP_LINK");
    return link ? link : "";
}

int ATLAS_GetIxtarexShopDownloadLinkBufferSize(int isBeta) { return (int)strlen(shop_link()) + 1; }
void ATLAS_GetIxtarexShopDownloadLink(char *link, int bufferSize, int isBeta)
{
    if (bufferSize > 0)
        snprintf(link, bufferSize, "%s", shop_link());
}

int ATLAS_CrmRefreshConfigs(void)
{
    s_refreshPending = 1;
    return 0;
}

/* A banner location shows a banner, any other pointcut an interstitial; with GAME_NO_ADS nothing shows. */
int ATLAS_CrmTriggerPointcut(const char *location, const char *p1n, const char *p1v, const char *p2n, const char *p2v, const char *p3n, const char *p3v)
{
    char json[512];
    int action;
    if (!s_pointcut)
        return CALLBACK_IS_NULL;
    if (setting("GAME_NO_ADS"))
        return SUCCESS;
    action = strstr(location, "banner") ? CRM_ACTION_GLADS_BANNER : CRM_ACTION_GLADS_INTERSTITIAL;
    snprintf(json, sizeof json, "{\"ads_location\":\"%s\",\"pointcut_id\":\"%s\",\"crm_action_type\":%d}", location, location, action);
    s_pointcut(action, 1, json);
    return SUCCESS;
}

/* An ad is always available, unless GAME_NO_ADS says none is. */
int ATLAS_CrmCheckActionAvailable(const char *location, const char *p1n, const char *p1v, const char *p2n, const char *p2v, const char *p3n, const char *p3v)
{
    return !setting("GAME_NO_ADS");
}

int ATLAS_GLAds_OnBackPressed(void) { return 0; }
/* No ad of the stand-in locks the orientation, so these callbacks are never called. */
int GLAds_Unity_Set_Callback_LockOrientation(int_cb cb) { return 0; }
int GLAds_Unity_Set_Callback_RestoreOrientation(void_cb cb) { return 0; }
