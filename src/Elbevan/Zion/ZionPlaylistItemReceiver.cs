/*
 * Turns an asynchronous playlist item fetch into a typed renderable object for a
 * RenderableObjectReceiver. FetchPlaylistItem subscribes to the fetch-complete message and then
 * asks ZionController to fetch. OnFetchComplete unsubscribes, reads the type field, builds a
 * Title, Lobby, Playlist or FlatPartial from the message, and passes it to the receiver.
 */
using System.Collections.Generic;


namespace Elbevan.Zion
{	
	public class ZionPlaylistItemReceiver
	{
		public RenderableObjectReceiver receiver;

		public ZionPlaylistItemReceiver(RenderableObjectReceiver receiver)
		{
			this.receiver = receiver;
		}

		public virtual void FetchPlaylistItem(RenderableObject.PlaylistItem item, bool prefetch = false)
		{
			// The handler is registered before the fetch starts, so a completion raised during the
			// call isn't missed.
			Elbevan.Zion.ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(Elbevan.Zion.ZionMessageFormat.OnFetchComplete, OnFetchComplete);	
			Elbevan.Zion.ZionSingleton<ZionController>.Instance.FetchPlaylistItem(item, prefetch);
		}

		public void OnFetchComplete(string messageType, Dictionary<string,object> jsonDict)
		{
			// Unsubscribes first, so the handler is removed even when the message has no type.
			Elbevan.Zion.ZionSingleton<ZionMessageCenter>.Instance.RemoveMessageHandler(Elbevan.Zion.ZionMessageFormat.OnFetchComplete, OnFetchComplete);

			if(!jsonDict.ContainsKey(Elbevan.Zion.Protocol.Type))
			{
				Logger.DebugLog("Error, fetch has no type");
				return;
			}

			string type = (string)jsonDict[Elbevan.Zion.Protocol.Type];

			// Any other type value is dropped, and the receiver is not called.
			if (type == Elbevan.Zion.Protocol.TypeTitle)
			{
				RenderableObject.Title title = RenderableObject.Title.Create(jsonDict);
				receiver.OnRenderableObjectReady(title);
			}
			else if (type == Elbevan.Zion.Protocol.TypeLobby)
			{
				RenderableObject.Lobby lobby = RenderableObject.Lobby.Create(jsonDict);
				receiver.OnRenderableObjectReady(lobby);
			}
			else if (type == Elbevan.Zion.Protocol.TypePlaylist)
			{
				RenderableObject.Playlist playlist = RenderableObject.Playlist.Create(jsonDict);
				receiver.OnRenderableObjectReady(playlist);
			}
			else if (type == Elbevan.Zion.Protocol.TypeFlatPartial)
			{
				RenderableObject.FlatPartial flatPartial = RenderableObject.FlatPartial.Create(jsonDict);
				receiver.OnRenderableObjectReady(flatPartial);
			}
		}
	}
}
