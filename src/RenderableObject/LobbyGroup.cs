/*
 * Builds a LobbyGroup from JSON. Its id, class and nested Playlist are set only when the playlist
 * object and both id keys exist; otherwise an empty group with null fields is returned.
 */
using Elbevan.Zion;
using System.Collections.Generic;

namespace RenderableObject
{
	public class LobbyGroup
	{
		public string groupId;
		public string groupClass;
		public Playlist playlist;

		public static LobbyGroup Create( Dictionary<string,object> json )
		{		
			LobbyGroup group = new LobbyGroup();

			Dictionary<string, object> playlistObj = ZionExtension.GetDictionary<string, object>( json, Protocol.Playlist );

			// A missing playlist object or key leaves playlist null, not an empty Playlist.
			if( playlistObj != null && json.ContainsKeys( Protocol.GroupID, Protocol.GroupClass ) )
			{
				group.groupId = json.GetString( Protocol.GroupID, string.Empty );
				group.groupClass = json.GetString( Protocol.GroupClass, string.Empty );
				group.playlist = Playlist.Create( playlistObj );
			}

			return group;
		}
	}
}
