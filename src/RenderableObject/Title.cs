/*
 * Converts fetched title JSON into a Title with Video, Tag and DisplayAsset lists, and writes part
 * of it back as a dictionary. Create returns an empty Title, without calling Populate, when
 * required keys are missing. Video round-trips its format and URL through the same two protocol
 * keys.
 */
using Elbevan.Zion;
using System.Collections.Generic;

namespace RenderableObject
{
	public class Video
	{	
		public string format;
		public string url;

		Video() {}

		public static Video Create( Dictionary<string,object> json )
		{
            // A missing key becomes an empty string.
            return new Video()
            {
                format = json.GetString(Protocol.VideoFormatID, string.Empty),
                url = json.GetString(Protocol.URL, string.Empty)
            };
		}

		public Dictionary<string, object> toDictionary()
		{
			var dict = new Dictionary<string, object>();
			dict[Protocol.VideoFormatID] = format;
			dict[Protocol.URL] = url;
			return dict;
		}
		
	}	

	public class Title : RenderableObject
	{
		public List<Video>  videos;
		public string title;
		public string titleId;
		public string thumb;
		public string poster;
		public string atlas;
		public string description;
		public float duration;
		public List<Tag> tags;
		public List<DisplayAsset> displayAssets;

		Title() : base() 
		{
			this.videos  = new List<Video>();
			this.tags = new List<Tag>();
			this.displayAssets = new List<DisplayAsset>();
		}

		public static Title Create( Dictionary<string, object> json )
		{		
			Dictionary<string, object> display = ZionExtension.GetDictionary<string, object>( json, Protocol.Display );

			Title instance = new Title();

			// Videos must be at the top level, and title, id, thumb, poster and atlas inside
			// display. Description and duration are optional.
			if( display != null &&
				json.ContainsKey( Protocol.Videos ) && 
				display.ContainsKeys( Protocol.Title, Protocol.ObjectID, Protocol.Thumb, Protocol.Poster, Protocol.Atlas ) )
			{				
				instance.title = display.GetString( Protocol.Title, string.Empty );
				instance.titleId = display.GetString( Protocol.ObjectID, string.Empty );
				instance.thumb = display.GetString( Protocol.Thumb, string.Empty );
				instance.poster = display.GetString( Protocol.Poster, string.Empty );
				instance.atlas = display.GetString( Protocol.Atlas, string.Empty );
				instance.description = display.GetString( Protocol.Description, string.Empty );
				// A missing duration becomes NaN, which keeps it apart from a zero duration.
				instance.duration = display.GetFloat( Protocol.Duration, float.NaN );

				List<object> videosArray = json.GetList( Protocol.Videos );
				List<object> tagsArray = json.GetList( Protocol.Tags);

				// foreach casts each element to a dictionary, so an element of any other type
				// throws InvalidCastException.
				foreach ( Dictionary<string, object> videoDict in videosArray )
				{
					instance.videos.Add( Video.Create( videoDict ) );
				}

				if (tagsArray != null)
				{
					foreach ( Dictionary<string, object> tagDict in tagsArray )
					{
						instance.tags.Add( Tag.Create( tagDict ) );
					}
				}

				// Display assets are optional and are read only when their key exists.
				if (json.ContainsKey(Protocol.DisplayAssets))
				{
					List<object> displayAssetsArray = json.GetList( Protocol.DisplayAssets );

					foreach ( Dictionary<string, object> displayAssetDict in displayAssetsArray )
					{
						instance.displayAssets.Add( DisplayAsset.Create( displayAssetDict ) );
					}
				}

				instance.Populate( json );
			}	

			return instance;
		}

		/// <summary>
		/// Writes only title, thumb, atlas and duration under display, plus videos at the top
		/// level; poster, description, ids, tags and display assets are left out.
		/// </summary>
		public Dictionary<string, object> toDictionary()
		{
			var dict = new Dictionary<string, object>();
			var videoList = new List<object>();

			foreach (var video in videos)
			{
				// Adds the Video objects themselves, not their toDictionary form.
				videoList.Add(video);
			}


			var displayDict = new Dictionary<string,object>();

			displayDict[Protocol.Title] = title;
			displayDict[Protocol.Thumb] = thumb;
			displayDict[Protocol.Atlas] = atlas;
			displayDict[Protocol.Duration] = duration;

			//First level
			dict[Protocol.Videos] = videoList;
			dict[Protocol.Display] = displayDict;

			return dict;		

		}
			
	}		


}
