using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Elbevan.Zion {
    // Base class. These are the hooks used by the lobby to set up all of its playlists.
    // Both the video and app playlists are a collection of items loaded and displayed as rows in the 
    // categoryized left side gestures panel.
    public class Playlist : MonoBehaviour, IPlaylist {
        public virtual void Setup(RenderableObject.LobbyGroup lg, ZionLobby lobby) { }

        /// <summary>
        /// The lobby manager fills registered playlists through IPlaylist; the group is rebuilt
        /// around the playlist for Setup, with no ZionLobby behind it.
        /// </summary>
        public IEnumerator ApplyPlaylistObject(RenderableObject.Playlist pl, string lobbyUrl, MarkupVersion markupVersion, Dictionary<string, object> worldStyle) {
            RenderableObject.LobbyGroup lg = new RenderableObject.LobbyGroup();
            lg.playlist = pl;
            Setup(lg, null);
            yield return null;
        }

        /// <summary>
        /// Playlists are keyed by GameObject name, so two playlists sharing a name replace each
        /// other.
        /// </summary>
        public void AddPlaylist() {
            // We sometimes add playlists that may already exist from dynamically switching between lobbies.
            // Caching still applies, so we don't need another flag. Just remove the old instance.
            if (ZionSingleton<ZionLobbyManager>.Instance.allPlaylists.ContainsKey(this.name)) {
                ZionSingleton<ZionLobbyManager>.Instance.allPlaylists.Remove(this.name);
            }
            // Removing first keeps Add from throwing on a duplicate key.
            ZionSingleton<ZionLobbyManager>.Instance.allPlaylists.Add(this.name, this);
        }

        public void RemovePlaylist() {
            ZionSingleton<ZionLobbyManager>.Instance.allPlaylists.Remove(this.name);
        }
    }
}
