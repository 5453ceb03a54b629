/*
 * Holds one lobby's data and links it to the shared playlists and the background sphere. Create
 * points the canvas at the gaze camera and hands every lobby group to the playlist registered
 * under its groupClass. It then starts downloading the first environment asset of type
 * "Background". The download callback marks the background loaded, passes the texture flag and
 * size to the lobby manager, and issues a native plugin render event. OnEnable and OnDisable track
 * whether the lobby is live, which SetMusic checks before playing.
 */
using UnityEngine;

namespace Elbevan.Zion {
    public class ZionLobby : MonoBehaviour {
        public static bool backgroundTransition = false;

        public RenderableObject.Lobby lobby;
        public Canvas canvas;
        public Texture thumbTexture;

        // Lets us test/debug with the default environment (for speed) even if there's an environment asset in the lobby data.
        public bool showDefaultEnvironment = false;
        private Texture cubemap;
        private AudioClip music;
        private bool lobbyLoaded = false;
        private bool backgroundIsLoaded = false;
        private int whichLobby = 0;

        public string id {
            get { return lobby.lobbyId; }
        }

        public bool BackgroundIsLoaded { get { return backgroundIsLoaded; } }

        public void OnEnable () {
            // lobbyLoaded follows the enabled state: set on enable, cleared on disable.
            lobbyLoaded = true;
        }

        public void OnDisable () {
            lobbyLoaded = false;
        }

        public void Create (RenderableObject.Lobby lobbyObj) {
            if (canvas) {
                canvas.worldCamera = ZionSingleton<ZionGaze>.Instance.GetEventCamera();
            }

            lobby = lobbyObj;

            // Our playlists are initialized at startup by ZionLobbyManager
            // Set each one with the lobby info
            for (int i = 0; i < lobby.lobbyGroups.Count; i++) {
                RenderableObject.LobbyGroup lg = lobby.lobbyGroups[i];
                Logger.DebugLog("Populating: " + lg.groupClass);
                PopulatePlaylist(lg, lg.playlist);
            }

            SetVideoSphereBackground();
        }

        public void SetVideoSphereBackground() {
            // Only the first "Background" asset is used. With none, nothing downloads and
            // BackgroundIsLoaded stays false.
            if (lobby.environmentAssets.Count > 0) {
                foreach (RenderableObject.Asset asset in lobby.environmentAssets) {
                    if (asset.assetType == "Background") {
                        SetVideoSphereUrl(asset.assetURL);
                        break;
                    }
                }
            }
        }

        private void SetVideoSphereUrl(string url) {
            ZionSingleton<ZionDownloadManager>.Instance.DownloadImageAndLoadTexture(url, OnTextureLoadReady);
        }

        private void PopulatePlaylist(RenderableObject.LobbyGroup lg, RenderableObject.Playlist pl) {
            // A groupClass with no registered playlist is skipped without logging. A registered
            // entry that is not a Playlist is logged and skipped.
            if (ZionSingleton<ZionLobbyManager>.Instance.allPlaylists.ContainsKey(lg.groupClass)) {
                Playlist playlist = ZionSingleton<ZionLobbyManager>.Instance.allPlaylists[lg.groupClass] as Playlist;
                if (playlist == null) {
                    Logger.DebugLog("Playlist not found! Expecting: " + lg.groupClass);
                    return;
                }
                playlist.Setup(lg, this);
            }
        }

        private void OnTextureReady (string url, Texture2D lobbyImage) {
            Logger.DebugLog("Lobby texture ready! Telling lobby manager to display on video sphere. " + url);
            backgroundIsLoaded = true;
            ZionSingleton<ZionLobbyManager>.Instance.SetLobbyTexture(url, lobbyImage, backgroundTransition);
        }

        private void OnTextureLoadReady (string url, int textureFlag, int imageWidth, int imageHeight) {
			Logger.DebugLog("OnTextureLoadReady " + url);
			backgroundIsLoaded = true;
			// The texture details reach the lobby manager before GL.IssuePluginEvent queues the
			// native plugin's render-thread callback with this event id.
			ZionSingleton<ZionLobbyManager>.Instance.PrepareLobbyImageTexture (textureFlag, imageWidth, imageHeight);
			GL.IssuePluginEvent(1977);
        }
        
        private void SetMusic () {
            // Plays only while the lobby is enabled and a clip is set, using the AudioSource on
            // the lobby manager's object if it has one.
            if (lobbyLoaded && music != null) {
                AudioSource source = ZionSingleton<ZionLobbyManager>.Instance.GetComponent<AudioSource> ();
                if (source != null) {
                    source.clip = music;
                    source.Play ();
                }
            }
        }
    }
}
