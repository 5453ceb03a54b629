/*
 * Builds Lobby objects from fetched JSON dictionaries, along with their environment Assets,
 * LobbyGroups and Tags. Each Create method returns an instance even when required keys are
 * missing, leaving its fields at default values or empty lists. Asset also derives a bundle URL
 * and the key path used inside the bundle.
 */
using System;
using System.Collections.Generic;
using Elbevan.Zion;

namespace RenderableObject
{
	/// <summary>
	/// One asset bundle entry, located by a base URL and a key.
	/// </summary>
	public class Asset
	{
		public string assetURL;
		public string assetKey;
		public string assetType;

		public string getAssetBundleURL()
		{
			// For assetURL "a/b/env1" and key "tree", this gives "a/b/env1/tree".
			return this.assetURL + "/" + this.assetKey;
		}

		public string keyInAssetBundle
		{
			get
			{
				// With the same example the folder is "env1", giving
				// "assets/zion/assetbundlesource/env1/tree"; with no slash, LastIndexOf gives -1
				// and the whole URL becomes the folder.
				string assetFolder = this.assetURL.Substring( this.assetURL.LastIndexOf('/') + 1 );
				return "assets/zion/assetbundlesource/" + assetFolder + "/" + this.assetKey;
			}
		}

		public static Asset Create( Dictionary<string, object> json )
		{
			Asset instance = new Asset();					

			// All three keys must be present; otherwise all three fields stay null.
			if( json.ContainsKeys( Protocol.AssetURL, Protocol.AssetKey, Protocol.AssetType ) )
			{
				instance.assetURL = json.GetString( Protocol.AssetURL, string.Empty );
				instance.assetKey = json.GetString( Protocol.AssetKey, string.Empty );
				instance.assetType = json.GetString( Protocol.AssetType, string.Empty );
			}

			return instance;
		}
	}

	public class Lobby : RenderableObject
	{
		public string lobbyId;
		public string layoutName;
		public string layoutVersion;
		public MarkupVersion markupVersion;
		public Dictionary<string, object> lobbyLayout;
		public List<Asset> environmentAssets;
		public List<LobbyGroup> lobbyGroups;
		public List<Tag> tags;

		/// <summary>
		/// Private so that instances come from Create; the lists start empty and never null.
		/// </summary>
		Lobby() : base()
		{			
			this.environmentAssets = new List<Asset> ();
			this.lobbyGroups = new List<LobbyGroup> ();
			this.tags = new List<Tag>();
			this.markupVersion = new MarkupVersion ();
		}

		public static Lobby Create( Dictionary<string, object> json )
		{		
			Dictionary<string, object> displayObj = ZionExtension.GetDictionary<string, object>( json, Protocol.Display );

			Lobby instance = new Lobby();

			// Needs the display object, ObjectID and LobbyGroups at the top level, and
			// EnvironmentAssets and LobbyLayout inside display. Otherwise an empty Lobby is
			// returned and Populate is not called.
			if( displayObj != null && 
				json.ContainsKeys( Protocol.ObjectID, Protocol.LobbyGroups ) && 
				displayObj.ContainsKeys( Protocol.EnvironmentAssets, Protocol.LobbyLayout ) )
			{
				instance.lobbyId = json.GetString( Protocol.ObjectID, string.Empty );
				// A missing layout version falls back to the string form of
				// MarkupVersion.BaseVersion, which is then parsed into markupVersion.
				instance.layoutVersion = displayObj.GetString(Protocol.LayoutVersion, MarkupVersion.BaseVersion.ToString());
				instance.markupVersion.SetVersion(instance.layoutVersion);
				instance.layoutName = displayObj.GetString( Protocol.LayoutName, null );
				instance.lobbyLayout = displayObj.GetDictionary<string, object>( Protocol.LobbyLayout );

				List<object> assetsArray = displayObj.GetList( Protocol.EnvironmentAssets );
				List<object> lobbyGroupsArray = json.GetList( Protocol.LobbyGroups );
                List<object> tagsArray = json.GetList(Protocol.Tags);

				// foreach casts each element to a dictionary, so an element of any other type
				// throws InvalidCastException.
				foreach ( Dictionary<string, object> assetDict in assetsArray )
				{
					instance.environmentAssets.Add( Asset.Create( assetDict ) );
				}

				foreach ( Dictionary<string, object> lobbyGroupDict in lobbyGroupsArray )
				{
					instance.lobbyGroups.Add( LobbyGroup.Create( lobbyGroupDict ) );
				}

				// Tags are optional; a missing list leaves tags empty.
				if (tagsArray != null)
				{
					foreach ( Dictionary<string, object> tagDict in tagsArray )
					{
						instance.tags.Add( Tag.Create( tagDict ) );
					}
				}

				// Populate runs only for a lobby that passed the key check, after all lists are
				// filled.
				instance.Populate( json );
			}

			return instance;
		}
	}
}
