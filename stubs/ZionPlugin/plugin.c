// Stand-in for the native "ZionPlugin" library (libZionPlugin.so) that the app reaches through
// DllImport (ZionComm, ZionMedia, ZionGeometry, SplashManager, ZionController).
//
// Build: stubs/ZionPlugin/ZionPlugin.targets compiles it with gcc into libZionPlugin.so beside the binaries.
//
// What it does:
// - A thread-safe queue of JSON messages to the app (one recursive mutex guards the queue and all
//   state). Messages the app sends are handled at once, in arrival order, and every answer goes
//   back through the queue that the app polls. Each message in and out is printed on one line:
//   "[plugin] <- {...}" (received) and "[plugin] -> {...}" (queued for the app).
// - The content server is a folder. StartPlugin {params:{server, lobby}} sets the server root:
//   a folder path or a file:// URL (relative paths are made absolute). There is never any network.
// - URL to file: "file://X" and absolute paths are used as they are when that file exists; any
//   other path is taken relative to the server root ("title/ocean" -> <root>/title/ocean); the
//   path part of an http(s) URL is also read under the server root. "?query" and "#frag" are
//   dropped. A path that names no file is tried again with ".json" appended, so the home lobby
//   "<server>/home" is the file <root>/home.json.
// - Documents are JSON objects; OnHomeLobbyReady / OnFetchComplete carry the document's keys
//   plus MessageType (and "url" = the requested URL when the document has none). A lobby group
//   whose "playlist" is a URL string gets that playlist document inlined.
// - Video is a clock (monotonic time) over the title's display.duration, paused while paused;
//   OnVideoFinished is queued when the clock reaches the end (checked whenever the app polls).
//   A title's first "videos" entry may give: layout (ZionMedia.PanoramaLayout number), width,
//   height, frame_rate, flags (ZionRender.JMFlag), streaming, atmos, subtitles (path of a .srt),
//   thumbs_per_row and total_thumbs (for display.atlas, the seek thumbnail atlas).
// - configready's localconfig: the defaults below, overlaid by the JSON file named by the
//   environment variable ZION_LOCALCONFIG, or else by <application data dir>/localconfig.json.
// - ZionStubRaise(json) queues a message as if the plugin raised it (host command).
#include "json.h"
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <limits.h>
#include <time.h>
#include <unistd.h>
#include <sys/stat.h>
#include <sys/utsname.h>

typedef struct Msg { char *s; struct Msg *next; } Msg;
static pthread_mutex_t M;
static pthread_once_t once = PTHREAD_ONCE_INIT;
static Msg *qhead, *qtail;
static int qcount;
static char root[PATH_MAX] = ".", server[PATH_MAX], lobby[PATH_MAX];
static J *title;                         /* the title PlayVideo plays: last non-prefetch Fetch */
static int ready, playing, paused, muted, seekframe, lastEvent, sideload;
static double dur, pos, t0, volume = 1.0;
static float fps, quat[4];
static void *textures[3];
static int texW, texH, geoLayout;

static void init(void) {
    pthread_mutexattr_t a;
    pthread_mutexattr_init(&a);
    pthread_mutexattr_settype(&a, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(&M, &a);
}
static void lock(void) { pthread_once(&once, init); pthread_mutex_lock(&M); }
static void unlock(void) { pthread_mutex_unlock(&M); }

static double now(void) { struct timespec ts; clock_gettime(CLOCK_MONOTONIC, &ts); return ts.tv_sec + ts.tv_nsec / 1e9; }
static double cur(void) { double t = playing && !paused ? pos + now() - t0 : pos; return t > dur ? dur : t; }

static J *msg(const char *type) { return j_set(j_new(J_OBJ), "MessageType", j_newstr(type)); }
static J *jbool(int b) { return j_new(b ? J_TRUE : J_FALSE); }

/* Queues a message for the app (takes ownership of m). */
static void push(J *m) {
    Msg *q = calloc(1, sizeof *q);
    q->s = j_dump(m);
    j_free(m);
    lock();
    printf("[plugin] -> %s\n", q->s);
    fflush(stdout);
    if (qtail) qtail->next = q; else qhead = q;
    qtail = q;
    qcount++;
    unlock();
}

static void tick(void) {
    if (playing && !paused && pos + now() - t0 >= dur) {
        pos = dur; playing = 0;
        push(msg("OnVideoFinished"));
    }
}

/* --- files ------------------------------------------------------------------------------- */
static int tryfile(const char *p, char *out) {
    char q[PATH_MAX + 8];
    struct stat st;
    if (!stat(p, &st) && S_ISREG(st.st_mode)) return realpath(p, out) != NULL;
    snprintf(q, sizeof q, "%s.json", p);
    if (!stat(q, &st) && S_ISREG(st.st_mode)) return realpath(q, out) != NULL;
    return 0;
}

/* Maps a URL from the app or a document to an existing local file (absolute path in out). */
static int resolve(const char *url, char *out) {
    char u[PATH_MAX], p[2 * PATH_MAX + 2];
    const char *s;
    int rel = 0;
    if (!url || !*url) return 0;
    if (!strncmp(url, "file://", 7)) url += 7;
    else if ((s = strstr(url, "://"))) { url = strchr(s + 3, '/'); rel = 1; if (!url) return 0; }
    snprintf(u, sizeof u, "%s", url);
    u[strcspn(u, "?#")] = 0;
    if (u[0] == '/' && !rel && tryfile(u, out)) return 1;
    snprintf(p, sizeof p, "%s/%s", root, u + (u[0] == '/'));
    return tryfile(p, out);
}

static char *readfile(const char *path) {
    FILE *f = fopen(path, "rb");
    char *b;
    long n;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END); n = ftell(f); fseek(f, 0, SEEK_SET);
    b = malloc(n + 1);
    n = (long)fread(b, 1, n, f);
    b[n] = 0;
    fclose(f);
    return b;
}

/* Reads the document behind url; *reason tells why not on failure. */
static J *fetchdoc(const char *url, const char **reason) {
    char path[PATH_MAX], *text;
    J *doc, *g, *pl;
    if (!resolve(url, path)) { *reason = "not_found"; return NULL; }
    text = readfile(path);
    doc = j_parse(text);
    free(text);
    if (!doc || doc->t != J_OBJ) { j_free(doc); *reason = "decode_error"; return NULL; }
    if (!j_get(doc, "url")) j_set(doc, "url", j_newstr(url));
    /* A lobby group may name its playlist by URL; like a server, send the lobby with it inlined. */
    for (g = j_get(doc, "lobby_groups") ? j_get(doc, "lobby_groups")->c : NULL; g; g = g->next)
        if ((pl = j_get(g, "playlist")) && pl->t == J_STR && (pl = fetchdoc(pl->s, reason))) j_set(g, "playlist", pl);
    return doc;
}

/* Width and height from a PNG or JPEG header; 0 when unknown. */
static int imagesize(const char *path, int *w, int *h) {
    unsigned char b[64 * 1024];
    size_t n, i;
    FILE *f = fopen(path, "rb");
    *w = *h = 0;
    if (!f) return 0;
    n = fread(b, 1, sizeof b, f);
    fclose(f);
    if (n >= 24 && !memcmp(b, "\x89PNG", 4)) {
        *w = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
        *h = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
    } else if (n > 4 && b[0] == 0xFF && b[1] == 0xD8) {
        for (i = 2; i + 9 < n && b[i] == 0xFF; i += 2 + (b[i + 2] << 8 | b[i + 3])) {
            unsigned char c = b[i + 1];
            if (c >= 0xC0 && c <= 0xCF && c != 0xC4 && c != 0xC8 && c != 0xCC) {
                *h = b[i + 5] << 8 | b[i + 6]; *w = b[i + 7] << 8 | b[i + 8]; break;
            }
        }
    }
    return *w > 0;
}

/* --- messages from the app ------------------------------------------------------------- */
static J *firstvideo(void) { J *v = j_get(title, "videos"); return v && v->t == J_ARR ? v->c : NULL; }

static void fetchhome(void) {
    char url[2 * PATH_MAX + 2];
    const char *reason;
    J *doc;
    snprintf(url, sizeof url, "%s/%s", server, lobby);
    if ((doc = fetchdoc(url, &reason))) {
        push(j_set(doc, "MessageType", j_newstr("OnHomeLobbyReady")));
    } else {
        J *m = msg("OnHomeLobbyFetchDidTimeout");
        j_set(m, "FetchURL", j_newstr(url));
        push(j_set(m, "reason", j_newstr(reason)));
    }
}

static void startplugin(J *p) {
    struct utsname un;
    char host[256] = "localhost", ua[512];
    const char *s = j_str(p, "server", ".");
    J *m = msg("OnAnnounceUserAgent");
    snprintf(server, sizeof server, "%s", s);
    snprintf(lobby, sizeof lobby, "%s", j_str(p, "lobby", ""));
    if (!strncmp(s, "file://", 7)) s += 7;
    if (!realpath(*s ? s : ".", root)) snprintf(root, sizeof root, "%s", s);
    uname(&un);
    gethostname(host, sizeof host - 1);
    snprintf(ua, sizeof ua, "ZionPluginStandIn/1.0 (%s %s; %s)", un.sysname, un.release, un.machine);
    j_set(m, "UserAgent", j_newstr(ua));
    j_set(m, "BuildNumber", j_newstr("0"));
    push(j_set(m, "DisplayDeviceId", j_newstr(host)));
    fetchhome();
}

static void fetch(J *in) {
    const char *url = j_str(in, "FetchURL", ""), *reason;
    J *doc = fetchdoc(url, &reason), *m;
    if (!doc) {
        m = msg("OnFetchFailed");
        j_set(m, "FetchURL", j_newstr(url));
        push(j_set(m, "reason", j_newstr(reason)));
        return;
    }
    if (!j_bool(in, "FetchIsPrefetch", 0) && !strcmp(j_str(doc, "type", ""), "title")) {
        char *copy = j_dump(doc);
        j_free(title);
        title = j_parse(copy);
        free(copy);
    }
    push(j_set(doc, "MessageType", j_newstr("OnFetchComplete")));
}

static void playvideo(void) {
    J *v = firstvideo(), *d = j_get(title, "display"), *m;
    char path[PATH_MAX];
    int w, h, perRow = (int)j_num(v, "thumbs_per_row", 0), total = (int)j_num(v, "total_thumbs", 0);
    if (!title) {
        m = msg("OnPlayerFailed");
        push(j_set(m, "OnPlayerFailedReason", j_newstr("OnPlayerFailedVideoDownloadTimeout")));
        return;
    }
    dur = j_num(d, "duration", j_num(v, "duration", 0));
    push(msg("OnPlayerStartLoading"));
    push(j_set(msg("OnLoading"), "OnLoadingPercent", j_newnum(0, 1)));
    push(j_set(msg("OnLoading"), "OnLoadingPercent", j_newnum(100, 1)));
    push(msg("OnPlayerEndLoading"));
    m = msg("OnVideoReady");
    j_set(m, "OnVideoReadySubtitlePath", j_newstr(resolve(j_str(v, "subtitles", ""), path) ? path : ""));
    if (resolve(j_str(d, "atlas", ""), path) && perRow > 0 && total > 0) {
        j_set(m, "OnVideoReadyThumbPath", j_newstr(path));
        j_set(m, "OnVideoReadyThumbsPerRow", j_newnum(perRow, 1));
        j_set(m, "OnVideoReadyTotalThumbs", j_newnum(total, 1));
        if (imagesize(path, &w, &h)) {
            j_set(m, "OnVideoReadyThumbWidth", j_newnum(w / perRow, 1));
            j_set(m, "OnVideoReadyThumbHeight", j_newnum(h / ((total + perRow - 1) / perRow), 1));
        }
    }
    j_set(m, "OnVideoReadyIsAtmos", jbool(j_bool(v, "atmos", 0)));
    push(j_set(m, "OnVideoReadyIsAdaptiveStreaming", jbool(j_bool(v, "streaming", 0))));
    ready = playing = 1; paused = 0; pos = 0; t0 = now();
}

static void volumemsg(void) { push(j_set(msg("OnVolumeChanged"), "OnVolumeChanged", j_newnum(muted ? 0 : volume, 0))); }

static void loadfile(J *in, int image) {
    const char *url = j_str(in, image ? "LoadImageURL" : "DownloadURL", "");
    char path[PATH_MAX] = "";
    int w = 0, h = 0, ok = resolve(url, path);
    J *m = msg(image ? "OnLoadImageReady" : "OnDownloadReady");
    j_set(m, image ? "LoadImageURL" : "DownloadURL", j_newstr(url));
    j_set(m, image ? "LoadImagePath" : "DownloadPath", j_newstr(ok ? path : ""));
    if (image) {
        if (ok) imagesize(path, &w, &h);
        j_set(m, "LoadImageWidth", j_newnum(w, 1));
        j_set(m, "LoadImageHeight", j_newnum(h, 1));
        j_set(m, "LoadImageFlag", j_newnum(0, 1)); /* JM_FLAG_NEED_RGB_TEXTURE */
    }
    push(m);
}

static void handle(J *in) {
    const char *t = j_str(in, "MessageType", "");
    J *p;
    if (!strcmp(t, "StartPlugin")) startplugin(j_get(in, "params"));
    else if (!strcmp(t, "FetchHomeLobbyRetry")) fetchhome();
    else if (!strcmp(t, "Fetch")) fetch(in);
    else if (!strcmp(t, "PlayVideo")) playvideo();
    else if (!strcmp(t, "PauseVideo")) {
        if (playing && !paused) { pos = cur(); paused = 1; }
        push(msg("OnVideoPaused"));
    } else if (!strcmp(t, "ResumeVideo")) {
        if (paused) { t0 = now(); paused = 0; }
        push(msg("OnVideoResumed"));
    } else if (!strcmp(t, "Seek")) {
        double f = j_num(in, "SeekPercentage", 0);
        push(msg("OnSeekStart"));
        pos = (f < 0 ? 0 : f > 1 ? 1 : f) * dur; t0 = now(); seekframe = 1;
        push(msg("OnSeekComplete"));
    } else if (!strcmp(t, "StopVideo")) {
        pos = cur(); playing = 0;
        push(msg("OnVideoFinished"));
    } else if (!strcmp(t, "CancelVideo")) {
        playing = ready = 0;
        push(msg("OnVideoCancelled"));
    } else if (!strcmp(t, "SetVRMode")) {
        push(j_set(msg("OnVRMode"), "VRMode", jbool(j_bool(in, "VRMode", 0))));
    } else if (!strcmp(t, "SetVolume")) {
        p = j_get(in, "SetVolumeValue");
        if (p && p->t == J_NUM) volume = p->n;
        muted = 0; volumemsg();
    } else if (!strcmp(t, "Mute") || !strcmp(t, "Unmute")) {
        muted = !strcmp(t, "Mute"); volumemsg();
    } else if (!strcmp(t, "Download")) loadfile(in, 0);
    else if (!strcmp(t, "LoadImage")) loadfile(in, 1);
    else if (!strcmp(t, "StopPlugin")) playing = ready = 0;
    /* Everything else (usage events, DebugLog, EnterLobby, SetQuality...) is taken and logged. */
}

/* --- exported: message queue ------------------------------------------------------------- */
int ZionCommSendMessageFromScript(const char *message) {
    J *in = j_parse(message);
    lock();
    printf("[plugin] <- %s\n", message ? message : "(null)");
    fflush(stdout);
    if (in && in->t == J_OBJ) handle(in);
    else { printf("[plugin] not a JSON object, ignored\n"); fflush(stdout); }
    unlock();
    j_free(in);
    return in ? 0 : -1;
}

int ZionCommNumAvailableMessagesFromPlugin(void) { int n; lock(); tick(); n = qcount; unlock(); return n; }
void ZionCommLockMessageQueue(void) { lock(); }
void ZionCommUnlockMessageQueue(void) { unlock(); }
int ZionCommReceiveMessageLengthFromPlugin(void) { int n; lock(); n = qhead ? (int)strlen(qhead->s) : 0; unlock(); return n; }

void ZionCommReceiveMessageFromPlugin(char **nativeString) {
    Msg *q;
    lock();
    q = qhead;
    *nativeString = q ? q->s : NULL;
    if (q) { qhead = q->next; if (!qhead) qtail = NULL; qcount--; free(q); }
    unlock();
}

void ZionFinishThread(void) {}

int ZionStubRaise(const char *json) {
    J *m = j_parse(json);
    if (!m || m->t != J_OBJ || !j_get(m, "MessageType")) {
        printf("[plugin] ZionStubRaise: needs a JSON object with MessageType: %s\n", json ? json : "(null)");
        fflush(stdout);
        j_free(m);
        return -1;
    }
    push(m);
    return 0;
}

/* --- exported: start-up and shutdown --------------------------------------------------- */
int JMGetApplicationDataDir(char **nativeString);

int ZionStartup(void) {
    static const char *defaults = "{\"hasSideLoadContent\":false,\"skipPreview\":false,\"skipPostPlayback\":false,"
        "\"exitVideoOnAppPause\":false,\"hideVideoControllers\":false,\"hideVRModeButton\":false,"
        "\"showHomeNavLink\":true,\"textureScale\":0.0,\"defaultViewerSelection\":\"\"}";
    J *cfg = j_parse(defaults), *file = NULL, *e, *next;
    char *dir = NULL, path[PATH_MAX + 32], *text;
    const char *env = getenv("ZION_LOCALCONFIG");
    JMGetApplicationDataDir(&dir);
    snprintf(path, sizeof path, "%s/localconfig.json", dir);
    free(dir);
    text = readfile(env && *env ? env : path);
    if (text && !(file = j_parse(text))) printf("[plugin] localconfig is not valid JSON, defaults used\n");
    free(text);
    if (file && file->t == J_OBJ) {
        for (e = file->c; e; e = next) { next = e->next; e->next = NULL; j_set(cfg, e->k, e); }
        file->c = NULL;
    }
    j_free(file);
    sideload = j_bool(cfg, "hasSideLoadContent", 0);
    push(j_set(msg("configready"), "localconfig", cfg));
    return 0;
}

int ZionHasSideload(void) { return sideload; }

int ZionShutdown(void) { lock(); playing = ready = 0; j_free(title); title = NULL; unlock(); return 0; }
int ZionFpsChanged(float f) { fps = f; return 0; }

/* --- exported: media ------------------------------------------------------------------- */
int JMOpen(const char *url) {
    int r;
    (void)url;
    lock();
    r = ready ? 0 : 1; /* ERROR_MEDIA_NOT_EXIST until OnVideoReady */
    if (ready) { playing = 1; paused = 0; pos = 0; t0 = now(); }
    unlock();
    return r;
}

int JMClose(void) { lock(); ready = playing = 0; unlock(); return 0; }

int JMQueryVideoProperties(int frameCount, int *layout, int *frameRate, int *width, int *height, float *frameScale,
                           float *duration, int *flags, float *yaw, float *pitch, float *xscale, float *yscale, int *streaming) {
    J *v;
    (void)frameCount;
    lock();
    if (!ready) { unlock(); return 2; } /* ERROR_NO_MEDIA_OPEN */
    v = firstvideo();
    *layout = (int)j_num(v, "layout", 5);
    *frameRate = (int)j_num(v, "frame_rate", 30);
    *width = (int)j_num(v, "width", 2048);
    *height = (int)j_num(v, "height", 2048);
    *frameScale = 1.0f;
    *duration = (float)dur;
    *flags = (int)j_num(v, "flags", 0);
    *yaw = *pitch = 0.0f;
    *xscale = *yscale = 1.0f;
    *streaming = j_bool(v, "streaming", 0);
    unlock();
    return 0;
}

int JMGetVideoTime(float *currentTime, float *totalTime) {
    int r;
    lock();
    tick();
    *currentTime = (float)cur();
    *totalTime = (float)dur;
    r = ready ? 0 : 2;
    unlock();
    return r;
}

int JMGetFrameWasUpdated(int *wasUpdated) {
    lock();
    *wasUpdated = seekframe || (playing && !paused);
    seekframe = 0;
    unlock();
    return 0;
}

int JMGetAudioLevel(float *v) { lock(); *v = muted ? 0.0f : (float)volume; unlock(); return 0; }
int JMSetQuaternion(float w, float x, float y, float z) { quat[0] = w; quat[1] = x; quat[2] = y; quat[3] = z; return 0; }
static int settex(void *a, void *b, void *c, int w, int h) { textures[0] = a; textures[1] = b; textures[2] = c; texW = w; texH = h; return 0; }
int JMSetRGBTexture(void *t, int w, int h) { return settex(t, NULL, NULL, w, h); }
int JMSetRGBATexture(void *t, int w, int h) { return settex(t, NULL, NULL, w, h); }
int JMSetNV12Texture(void *y, void *uv, int w, int h) { return settex(y, uv, NULL, w, h); }
int JMSetI420Texture(void *y, void *u, void *v, int w, int h) { return settex(y, u, v, w, h); }
void UnityRenderEvent(int eventId) { lastEvent = eventId; }

int JMGetApplicationDataDir(char **nativeString) {
    char dir[PATH_MAX];
    const char *env = getenv("ZION_APP_DATA_DIR"), *tmp = getenv("TMPDIR");
    if (env && *env) snprintf(dir, sizeof dir, "%s", env);
    else snprintf(dir, sizeof dir, "%s/zionplugin-%u", tmp && *tmp ? tmp : "/tmp", (unsigned)getuid());
    mkdir(dir, 0755);
    *nativeString = strdup(dir);
    return 0;
}

int JMGetDeviceModel(char *buffer, int capacity) {
    struct utsname un;
    if (!buffer || capacity <= 0) return -1;
    uname(&un);
    snprintf(buffer, capacity, "%s %s (%s)", un.sysname, un.machine, un.nodename);
    return 0;
}

int HasWritePermission(void) { return 1; }
void RequestWritePermission(void) {}

/* --- exported: geometry (no renderer here: the layout is kept, no meshes are made) ------ */
int JRLoadLayout(int layout, int nLayers, int nSlices) { (void)nLayers; (void)nSlices; geoLayout = layout; return 0; }
int JRUnloadLayout(void) { geoLayout = 0; return 0; }
int JRGetNumGeometry(void) { return 0; }
int JRQueryNumVertices(int geo) { (void)geo; return 0; }
int JRQueryVertexPropertyBufferSize(int geo) { (void)geo; return 0; }
int JRRetrieveVertexProperties(int geo, int eye, float *a, int n) { (void)geo; (void)eye; (void)a; (void)n; return 0; }
int JRQueryNumIndices(int geo) { (void)geo; return 0; }
int JRQueryIndexBufferSize(int geo) { (void)geo; return 0; }
int JRRetrieveIndices(int geo, int *a, int n) { (void)geo; (void)a; (void)n; return 0; }
