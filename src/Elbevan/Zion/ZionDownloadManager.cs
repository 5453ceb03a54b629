using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Elbevan.Zion
{
	/// <summary>
	/// Downloads images through the plugin. Download {DownloadURL, ForceRefetch} is answered by one
	/// OnDownloadReady {DownloadURL, DownloadPath} (an empty path when it failed). A texture is then
	/// read from the file here; an image to be drawn by the plugin is loaded by it with LoadImage
	/// {LoadImageURL, LoadImagePath}, answered by one OnLoadImageReady {LoadImageURL, LoadImageFlag,
	/// LoadImageWidth, LoadImageHeight}. ReleaseDownload {ReleaseDownloadURL} frees the plugin's
	/// copy once it is used. Requests for a URL already on its way share the one download.
	/// </summary>
	public class ZionDownloadManager : ZionSingleton<ZionDownloadManager>
	{
		public delegate void OnTextureReady(string url, Texture2D texture);
		public delegate void OnTextureLoadReady(string url, int textureFlag, int width, int height);

		public const string LoadImageFlag = "LoadImageFlag", LoadImageWidth = "LoadImageWidth", LoadImageHeight = "LoadImageHeight";

		private Dictionary<string, OnTextureReady> textureRequests = new Dictionary<string, OnTextureReady>();
		private Dictionary<string, OnTextureLoadReady> imageRequests = new Dictionary<string, OnTextureLoadReady>();
		private HashSet<string> downloading = new HashSet<string>();

		void Awake()
		{
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnDownloadReady, HandleDownloadReady);
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnLoadImageReady, HandleLoadImageReady);
		}

		public void DownloadTexture(string url, OnTextureReady callback, bool forceRefetch = false)
		{
			AddRequest(textureRequests, url, callback);
			Download(url, forceRefetch);
		}

		public void CancelDownloadTexture(string url, OnTextureReady callback)
		{
			RemoveRequest(textureRequests, url, callback);
		}

		public void DownloadImageAndLoadTexture(string url, OnTextureLoadReady callback)
		{
			AddRequest(imageRequests, url, callback);
			Download(url, false);
		}

		public void CancelDownloadImageAndLoadTexture(string url, OnTextureLoadReady callback)
		{
			RemoveRequest(imageRequests, url, callback);
		}

		private static void AddRequest<T>(Dictionary<string, T> requests, string url, T callback) where T : System.Delegate
		{
			T callbacks;
			requests.TryGetValue(url, out callbacks);
			requests[url] = (T)System.Delegate.Combine(callbacks, callback);
		}

		private static void RemoveRequest<T>(Dictionary<string, T> requests, string url, T callback) where T : System.Delegate
		{
			T callbacks;
			if (requests.TryGetValue(url, out callbacks)) {
				callbacks = (T)System.Delegate.Remove(callbacks, callback);
				if (callbacks == null) requests.Remove(url); else requests[url] = callbacks;
			}
		}

		private void Download(string url, bool forceRefetch)
		{
			if (downloading.Add(url)) {
				ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.Download,
					ZionMessageFormat.DownloadURL, url, ZionMessageFormat.ForceRefetch, forceRefetch);
			}
		}

		private void HandleDownloadReady(string messageType, Dictionary<string, object> jsonDict)
		{
			string url = jsonDict.GetString(ZionMessageFormat.DownloadURL, string.Empty);
			string path = jsonDict.GetString(ZionMessageFormat.DownloadPath, string.Empty);
			downloading.Remove(url);

			OnTextureReady textureCallbacks;
			if (textureRequests.TryGetValue(url, out textureCallbacks)) {
				textureRequests.Remove(url);
				textureCallbacks(url, LoadTexture(url, path));
			}

			// A cancelled image load no longer needs the plugin to decode the file.
			if (imageRequests.ContainsKey(url)) {
				ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.LoadImageMessageType,
					ZionMessageFormat.LoadImageURL, url, ZionMessageFormat.LoadImagePath, path);
			} else {
				Release(url);
			}
		}

		private void HandleLoadImageReady(string messageType, Dictionary<string, object> jsonDict)
		{
			string url = jsonDict.GetString(ZionMessageFormat.LoadImageURL, string.Empty);
			OnTextureLoadReady callbacks;
			if (imageRequests.TryGetValue(url, out callbacks)) {
				imageRequests.Remove(url);
				callbacks(url, jsonDict.GetInt(LoadImageFlag, (int)ZionRender.JMFlag.JM_FLAG_NEED_RGB_TEXTURE),
					jsonDict.GetInt(LoadImageWidth, 0), jsonDict.GetInt(LoadImageHeight, 0));
			}
			Release(url);
		}

		/// <summary>
		/// Null when the download failed or the file is no image.
		/// </summary>
		private Texture2D LoadTexture(string url, string path)
		{
			if (path == string.Empty || !File.Exists(path)) {
				Logger.LogError("ZionDownloadManager: download failed " + url);
				return null;
			}
			Texture2D texture = new Texture2D(2, 2);
			if (!texture.LoadImage(File.ReadAllBytes(path))) {
				Logger.LogError("ZionDownloadManager: not an image " + url);
				Destroy(texture);
				return null;
			}
			texture.name = url;
			return texture;
		}

		private void Release(string url)
		{
			ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.ReleaseDownload,
				ZionMessageFormat.ReleaseDownloadURL, url);
		}
	}
}
