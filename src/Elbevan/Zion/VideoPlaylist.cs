/*
 * Fills a StreamRoller grid from a lobby playlist and registers itself for lookup. As a widget
 * element, Setup(data) takes its GameObject name and border colour from the style dictionary. It
 * then calls AddPlaylist, which stores it in the lobby manager under that name. ZionLobby later
 * finds it by group class and calls Setup with the lobby group, which lays the items into rows of
 * columns thumbnails. ClearWidget releases pooled children, clears the rows and unregisters the
 * playlist.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace Elbevan.Zion {
    public class VideoPlaylist : Playlist, IWidgetElement {

        public TextAsset jsonSource;
        public Text headerText;
		public string widgetName;	// Need this for filtering text fields from json template.

        private int rowCount;
        private StreamRoller menu;
        public int columns = 3;
        private Color borderColor = Color.white;

        private class RowData {
            public List<string> urls;
            public RowData() {
                urls = new List<string>();
            }
        }

        private void Awake() {
            // Both Setup methods use this cached roller, so they rely on Awake having run first.
            menu = GetComponent<StreamRoller>();
        }

        public override void Setup(RenderableObject.LobbyGroup lg, ZionLobby lobby) {
            RenderableObject.Playlist playlist = lg.playlist;

            menu.playlist = playlist;

            if (headerText != null) {
                headerText.text = playlist.title;
            }

            // Rows round up, so 7 items with 3 columns gives ceil(7/3) = 3 rows, and 0 items gives
            // no rows.
            rowCount = Mathf.CeilToInt((float)playlist.playlistItems.Count / columns);
            int itemIndex = 0;
            for (int i = 0; i < rowCount; i++) {
                var row = menu.AddRow();
                int column = 0;
                while (column < columns && itemIndex < playlist.playlistItems.Count) {
                    var item = playlist.playlistItems[itemIndex];
                    // Assumes every row from AddRow has at least columns entries, each with a
                    // Thumbnail component.
                    Thumbnail thumbnail = row.entries[column].GetComponent<Thumbnail>();
                    Logger.DebugLog("setting thumb url: " + thumbnail.url);
                    thumbnail.url = item.thumb;
                    thumbnail.borderColor = borderColor;
                    thumbnail.SetTitle(item.title);
                    thumbnail.playlistItem = item;
                    itemIndex++;
                    column++;
                }
                // Unused slots in the last row are hidden, so with 7 items the last row shows
                // column 0 and hides columns 1 and 2.
                while (column < columns) {
                    row.entries[column].SetActive(false);
                    column++;
                }
            }
            // Enable next and previous buttons for panels with more rows
            // I did this because V/I panel looks funny with the buttons
            if (rowCount > 1) {
                // Gallery indicators and next/previous buttons appear only when there is more than
                // one row.
                menu.galleryIndicatorsLayout.gameObject.SetActive(true);
                menu.next.gameObject.SetActive(true);
                menu.prev.gameObject.SetActive(true);
            }
            else {
                menu.galleryIndicatorsLayout.gameObject.SetActive(false);
                menu.next.gameObject.SetActive(false);
                menu.prev.gameObject.SetActive(false);
            }
            menu.Init();
        }

        public void Setup(params object[] data) {
            Dictionary<string, object> styleDict = (Dictionary<string, object>)data[0];
            // The style's "name" becomes the GameObject name that AddPlaylist uses as its key, so
            // it must be set first. A missing "name" throws KeyNotFoundException.
            name = (string)styleDict["name"];
            if (styleDict.ContainsKey("color")) {
                borderColor = HexToColor((string)styleDict["color"]);
                // Thumbnails placed by a later Setup call get this colour as their border, and the
                // roller gets it as its highlight.
                menu.highlightColor = borderColor;
            }

            // Early...
            AddPlaylist();
        }

        public IEnumerator SetupWidgetElement(string layoutName, MarkupVersion markupVersion, Dictionary<string, object> styleDict, params object[] data) {
            Setup(data);
            yield return null;
        }

        // Nothing of its own to fade; its roller is a widget element and fades itself.
        public void Fade(float val) {
        }

        public void ClearWidget() {
            // Spare the widget text, release everything else
            for (int i = transform.childCount - 1; i > 1; i--) {
                Logger.DebugLog("VideoPlaylist.ClearWidget(): "+transform.GetChild(i).name);
                ZionSingleton<ZionObjectPool>.Instance.Release(transform.GetChild(i).gameObject);
            }
            GetComponent<StreamRoller>().ClearRows();
            // Unregistering by name means ZionLobby will no longer find this playlist until Setup
            // runs again.
            RemovePlaylist();
        }

        private Color HexToColor(string hex) {
            byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            return new Color32(r, g, b, 255);
        }
    }
}
