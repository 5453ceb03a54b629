/*
 * Builds playlist data objects from JSON that has already been parsed into string-keyed
 * dictionaries. Each class's static Create checks that its required keys are present, copies
 * string fields through ZionExtension helpers, and then calls the base Populate to fill the shared
 * URL and type fields. When a required key is missing, Create still returns an instance whose
 * fields stay at their defaults. Playlist.Create descends into each playlist entry through
 * PlaylistItem.Create, which in turn builds that entry's tags and display assets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenderableObject {
	/// <summary>
	/// Base class for the JSON-built types. Only Populate sets its four fields, and each subclass's
	/// Create calls Populate last.
	/// </summary>
	public class RenderableObject {
		public string sourceURL;
		public string nextURL;
		public string containerURL;
		public string type;
		
		public RenderableObject(){
		}
		
		
		public void Populate(Dictionary<string,object> json) {
			type = Elbevan.Zion.ZionExtension.GetString (json, Elbevan.Zion.Protocol.Type, null);
			sourceURL = Elbevan.Zion.ZionExtension.GetString (json, Elbevan.Zion.Protocol.URL, string.Empty);
			nextURL = Elbevan.Zion.ZionExtension.GetString (json, Elbevan.Zion.Protocol.Next, string.Empty);
			// An empty next URL is replaced by the source URL: a URL of "a" with a Next of ""
			// gives a nextURL of "a".
			nextURL = (nextURL == string.Empty) ? sourceURL : nextURL;
			
			containerURL = Elbevan.Zion.ZionExtension.GetString (json, Elbevan.Zion.Protocol.Container, string.Empty);
		}
		
		/// <summary>
		/// Wraps nextURL and containerURL in a fresh PlaylistItem; its thumb, title and lists stay
		/// at their constructor defaults.
		/// </summary>
		public PlaylistItem getNextPlaylistItem(){
			PlaylistItem pli = new PlaylistItem ();
			pli.url = nextURL;
			pli.container = containerURL;
			return pli;
		}
		
		/// <summary>
		/// Works like getNextPlaylistItem but uses sourceURL, so both items carry the same
		/// container.
		/// </summary>
		public PlaylistItem getPlaylistItem(){
			PlaylistItem pli = new PlaylistItem ();
			pli.url = sourceURL;
			pli.container = containerURL;
			return pli;
		}
	}

	public class FlatPartial : RenderableObject
	{
		public string id;
		public string content;
		public string description;


		public FlatPartial(){}
		
		/// <summary>
		/// Description, Content and ObjectID must all be present. Otherwise Create returns an empty
		/// FlatPartial without calling Populate, so the base URLs stay null.
		/// </summary>
		public static FlatPartial Create(Dictionary<string,object> json){
			FlatPartial flatPartial = new FlatPartial ();
			if (Elbevan.Zion.ZionExtension.ContainsKeys (json, new string[]{ 
                    Elbevan.Zion.Protocol.Description,
                    Elbevan.Zion.Protocol.Content,
                    Elbevan.Zion.Protocol.ObjectID}
				)) {
				
				flatPartial.description = Elbevan.Zion.ZionExtension.GetString (json, Elbevan.Zion.Protocol.Description, string.Empty);
				flatPartial.content = Elbevan.Zion.ZionExtension.GetString (json, Elbevan.Zion.Protocol.Content, string.Empty);			
				flatPartial.id = Elbevan.Zion.ZionExtension.GetString (json, Elbevan.Zion.Protocol.ObjectID, string.Empty);				
				flatPartial.Populate (json);
			}
			return flatPartial;
		}
	
	}

	public class Tag : RenderableObject
	{
		
		public string description;
		/// <summary>
		/// Nested asset dictionary copied from the ZionAsset key, which is not among the keys
		/// checked in Create.
		/// </summary>
		public Dictionary<string,object> zionAsset;
		public string thumb;
		public string title;
		
		public Tag(){
		}
		
		public static Tag Create(Dictionary<string,object> json){
			Tag tag = new Tag ();
			if (Elbevan.Zion.ZionExtension.ContainsKeys (json, new string[]{
                    Elbevan.Zion.Protocol.Description,
                    Elbevan.Zion.Protocol.Thumb,
                    Elbevan.Zion.Protocol.Title}
				)) {
				
				tag.description = Elbevan.Zion.ZionExtension.GetString (json, Elbevan.Zion.Protocol.Description, string.Empty);
				tag.thumb = Elbevan.Zion.ZionExtension.GetString (json, Elbevan.Zion.Protocol.Thumb, string.Empty);
				tag.title = Elbevan.Zion.ZionExtension.GetString (json, Elbevan.Zion.Protocol.Title, string.Empty);
				tag.zionAsset=Elbevan.Zion.ZionExtension.GetDictionary<string,object> (json, Elbevan.Zion.Protocol.ZionAsset);
				tag.Populate (json);
			}
			return tag;
		}
	}
		
		
	public class DisplayAsset : RenderableObject {		
		public string assetType;
		public string assetURL;
		public string assetVersion;

		public DisplayAsset(){}
		
		/// <summary>
		/// Pixel widths keyed by asset type name. The dictionary is shared by all instances and
		/// filled on the first Create call.
		/// </summary>
		static Dictionary<string,int> widthMap = new Dictionary<string, int>{};
		
		public static DisplayAsset Create(Dictionary<string,object> json){
			// The Count check makes the fill run only once.
			if(widthMap.Count == 0)
			{
				widthMap["image-poster"]=1920;
				widthMap["image-xlarge"]=1456;
				widthMap["image-large"]=1024;
				widthMap["image-medium-large"]=720;
				widthMap["image-medium"]=512;
				widthMap["image-small-medium"]=368;
				widthMap["image-small"]=256;
				widthMap["image-xsmall"]=176;
				widthMap["image-xxsmall"]=128;
				widthMap["icon-xlarge"]=96;
				widthMap["icon-large"]=64;
				widthMap["icon-medium-large"]=48;
				widthMap["icon-medium"]=32;
				widthMap["icon-small-medium"]=24;
				widthMap["icon-small"]=16;
				widthMap["icon-xsmall"]=12;
				widthMap["icon-xxsmall"]=8;
			}
			DisplayAsset displayAsset = new DisplayAsset ();
			if (Elbevan.Zion.ZionExtension.ContainsKeys (json, new string[]{ 
                    Elbevan.Zion.Protocol.DisplayAssetType,
					Elbevan.Zion.Protocol.DisplayAssetVersion,
					Elbevan.Zion.Protocol.DisplayAssetURL}
				)) {
				
				displayAsset.assetType = Elbevan.Zion.ZionExtension.GetString (json, Elbevan.Zion.Protocol.DisplayAssetType, string.Empty);
				displayAsset.assetType = Elbevan.Zion.ZionExtension.GetString (json, Elbevan.Zion.Protocol.DisplayAssetType, string.Empty);
								
				displayAsset.assetVersion = Elbevan.Zion.ZionExtension.GetString (json, Elbevan.Zion.Protocol.DisplayAssetVersion, string.Empty);
				displayAsset.assetURL = Elbevan.Zion.ZionExtension.GetString (json, Elbevan.Zion.Protocol.DisplayAssetURL, string.Empty);
				displayAsset.Populate (json);
			}
			return displayAsset;
		}
		
		/// <summary>
		/// assetType must be one of the widthMap keys. For example, "icon-medium" returns 32, while
		/// an unknown or empty type makes the indexer throw KeyNotFoundException, and a null type
		/// throws ArgumentNullException.
		/// </summary>
		public int GetWidth(){
			return widthMap[this.assetType];
		}
				
	}

	public class PlaylistItem
	{		
		public string url;
		public string thumb;
		public string thumbActive;
		public string title;
		public string container;
		public List<Tag> tags;
		public List<DisplayAsset> displayAssets;
		
		/// <summary>
		/// The lists start empty so callers can iterate them even when Create finds required keys
		/// missing.
		/// </summary>
		public PlaylistItem(){
			tags = new List<Tag>();
			displayAssets = new List<DisplayAsset>();
		}

		public static PlaylistItem Create(Dictionary<string,object> json){
			PlaylistItem item = new PlaylistItem ();
			
			// Thumb, title and thumbActive live in a nested Display dictionary. Without it, the
			// item comes back with null strings and empty lists.
			Dictionary<string,object> display = Elbevan.Zion.ZionExtension.GetDictionary<string, object> (json, Elbevan.Zion.Protocol.Display);
			
			if(display == null){
				return item;
			}
			// URL and Container must be on the item, and Thumb and Title on its display;
			// ThumbActive is read but not required.
			if (Elbevan.Zion.ZionExtension.ContainsKeys (json, new string[]{ 
                    Elbevan.Zion.Protocol.URL,
                    Elbevan.Zion.Protocol.Container}
			) && Elbevan.Zion.ZionExtension.ContainsKeys (display, new string[]{
                    Elbevan.Zion.Protocol.Thumb,
                    Elbevan.Zion.Protocol.Title}
			)) {
				
				item.url = Elbevan.Zion.ZionExtension.GetString (json, Elbevan.Zion.Protocol.URL, string.Empty);
				item.container = Elbevan.Zion.ZionExtension.GetString (json, Elbevan.Zion.Protocol.Container, string.Empty);
				
				item.thumb = Elbevan.Zion.ZionExtension.GetString (display, Elbevan.Zion.Protocol.Thumb, string.Empty);
				item.title = Elbevan.Zion.ZionExtension.GetString (display, Elbevan.Zion.Protocol.Title, string.Empty);
				item.thumbActive = Elbevan.Zion.ZionExtension.GetString (display, Elbevan.Zion.Protocol.ThumbActive, string.Empty);				

				// Tags and DisplayAssets are optional. Each entry in either list is read as a
				// Dictionary<string,object> and built with its own Create, which yields an empty
				// object when that entry lacks required keys.
				if (json.ContainsKey (Elbevan.Zion.Protocol.Tags)) {					

					var jsonTags = Elbevan.Zion.ZionExtension.GetList(json, Elbevan.Zion.Protocol.Tags);
					
					foreach( Dictionary<string,object> tagDict in jsonTags){
						item.tags.Add(Tag.Create(tagDict));
					}
				}
				if (json.ContainsKey (Elbevan.Zion.Protocol.DisplayAssets)) {					
		

				var displayAssetJson = Elbevan.Zion.ZionExtension.GetList(json, Elbevan.Zion.Protocol.DisplayAssets);
					foreach( Dictionary<string,object> displayAssetDict in displayAssetJson){
						item.displayAssets.Add(DisplayAsset.Create(displayAssetDict));
					}
				}
			}
			return item;
		}
	}

	public class Playlist : RenderableObject {		
		public string playlistID;
		public string title;
		public string description;		
		public string associatedLobby;
		public List<PlaylistItem> playlistItems;
		
		
		/// <summary>
		/// The constructor is private, so instances come only from Create.
		/// </summary>
		private Playlist(){
			playlistItems = new List<PlaylistItem>();
		}

		public static Playlist Create(Dictionary<string,object> json){
			Playlist playlist = new Playlist ();
			Dictionary<string,object> display=Elbevan.Zion.ZionExtension.GetDictionary<string,object>(json, Elbevan.Zion.Protocol.Display);
			// A missing Display dictionary yields a playlist with no items and null fields.
			if(display == null){
				return playlist;
			}
			// PlaylistID, Display and the Playlist list must exist, and the display must carry a
			// Title; AssociatedLobby and Description are optional.
			if (Elbevan.Zion.ZionExtension.ContainsKeys (json, new string[]{ 
                    Elbevan.Zion.Protocol.PlaylistID,
                    Elbevan.Zion.Protocol.Display,
                    Elbevan.Zion.Protocol.Playlist}
			)&& display.ContainsKey(Elbevan.Zion.Protocol.Title)
			) {				
				playlist.playlistID = Elbevan.Zion.ZionExtension.GetString (json, Elbevan.Zion.Protocol.PlaylistID, string.Empty);
				playlist.title = Elbevan.Zion.ZionExtension.GetString (display, Elbevan.Zion.Protocol.Title, string.Empty);
				playlist.associatedLobby = Elbevan.Zion.ZionExtension.GetString (json, Elbevan.Zion.Protocol.AssociatedLobby, string.Empty);
				playlist.description = Elbevan.Zion.ZionExtension.GetString (display, Elbevan.Zion.Protocol.Description, string.Empty);
				
								
				var playlistJson = Elbevan.Zion.ZionExtension.GetList(json, Elbevan.Zion.Protocol.Playlist);
				// Every entry becomes a PlaylistItem even when its own keys are incomplete, so the
				// item count matches the length of the JSON list.
				foreach( Dictionary<string,object> itemDict in playlistJson){	
					playlist.playlistItems.Add(PlaylistItem.Create(itemDict));
				}
				
				playlist.Populate (json);
			}
			return playlist;
		}
	}
}
