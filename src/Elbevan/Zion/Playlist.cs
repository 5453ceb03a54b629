using UnityEngine;

namespace Elbevan.Zion {
    // Base class. These are the hooks used by the lobby to set up all of its playlists.
    // Both the video and app playlists are a collection of items loaded and displayed as rows in the 
    // categoryized left side gestures panel.
    public class Playlist : MonoBehaviour {
        public virtual void Setup(RenderableObject.LobbyGroup lg, ZionLobby lobby) { }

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
