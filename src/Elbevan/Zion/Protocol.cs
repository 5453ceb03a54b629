/*
 * Holds only public static string fields that give names to fixed lowercase words, so callers
 * share one spelling of each instead of repeating literals. The fields are static but neither
 * const nor readonly, so any code can reassign one and every later reader sees the new value; they
 * also cannot serve as case labels in a switch, which needs constants.
 */
using UnityEngine;
using System.IO;

namespace Elbevan.Zion
{
	/// <summary>
	/// Every member is static, so an instance created through the implicit public constructor
	/// carries no state of its own.
	/// </summary>
	public class Protocol {
		public static string LobbyId = "lobby_id";
		public static string Display = "display";
		public static string DisplayAssets = "display_assets";
		public static string EnvironmentAssets = "environment_assets";

		public static string LobbyGroups = "lobby_groups";

		public static string LobbyLayout = "layout";
		public static string Tags = "tags";

		public static string LayoutVersion = "layout_version";
		public static string LayoutName = "layout_name";

		public static string AssetURL = "asset_url";
		public static string AssetKey = "asset_key";
		public static string AssetType = "asset_type";

		public static string DisplayAsset = "display_asset";
		/// <summary>
		/// Same text as AssetType, so a lookup under either name reads the same entry.
		/// </summary>
		public static string DisplayAssetType = "asset_type";
		/// <summary>
		/// Same text as URL further down, so both names match one key.
		/// </summary>
		public static string DisplayAssetURL = "url";
		public static string DisplayAssetVersion = "version";
		public static string DisplayAssetTypeDiorama = "diorama";
		public static string DisplayAssetTypeParallaxThumb = "parallax-thumb";

		public static string GroupID = "group_id";
		public static string GroupClass = "group_class";
		public static string Playlist = "playlist";
		public static string PlaylistID = "playlist_id";
		public static string AssociatedLobby = "associated_lobby";

		public static string Container = "container";

		public static string Title = "title";
		public static string Description = "description";
		public static string Formats = "formats";
		public static string Videos = "videos";
		public static string Manifest = "manifest";

		public static string VideoFormatID = "video_format_id";

		public static string ObjectID = "id";
		public static string Type = "type";

		public static string TypeLobby = "lobby";
		/// <summary>
		/// TypeTitle has the same text as Title, and TypePlaylist the same as Playlist; comparing
		/// strings cannot tell which field produced a value.
		/// </summary>
		public static string TypeTitle = "title";
		public static string TypePlaylist = "playlist";

		/// <summary>
		/// Same text as FlatPartial below.
		/// </summary>
		public static string TypeFlatPartial = "flatpartial";

		public static string Next = "next";

		public static string URL = "url";

		public static string Path = "path";
		public static string Thumb = "thumb";
		public static string ThumbActive = "thumb_active";
		public static string Atlas = "atlas";

		public static string Poster = "poster";
		public static string Duration = "duration";

		public static string JSON = "json";

		public static string Tag = "tag";
		public static string ZionAsset = "zion_asset";

		public static string FlatPartial = "flatpartial";
		public static string Content = "content";

		/// <summary>
		/// Reason and the seven fields after it hold distinct strings, so each can be told apart by
		/// plain string equality.
		/// </summary>
		public static string Reason = "reason";
		public static string NotFound = "not_found";
		public static string UpgradeNeeded = "upgrade_needed";
		public static string NotAllowed = "not_allowed";
		public static string ServerError = "server_error";
		public static string OtherError = "other_error";
		public static string Timeout = "timeout";
		public static string DecodeError = "decode_error";

		public static string VbrQuality = "vbrquality";
		public static string VbrQualityAuto = "auto";
		public static string VbrQualityHigh = "high";
		/// <summary>
		/// Medium is spelled "med", not "medium", so code comparing against the full word would not
		/// match it.
		/// </summary>
		public static string VbrQualityMedium = "med";
		public static string VbrQualityLow = "low";
	}
}
