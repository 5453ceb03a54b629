/*
 * Fills a navigation row from a playlist. It creates one pooled nav button per playlist item, one
 * per frame, then arranges them on an arc and hands them to the NavBar on the same object.
 * SetupWidgetElement names the widget and registers it with the lobby manager under that name;
 * ClearWidget returns the buttons to the pool and unregisters by the same name. Two test keys fade
 * every button in or out through Fade.
 */
using Elbevan;
using Elbevan.Zion;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Elbevan.Zion
{
    public class NavPlaylist : MonoBehaviour, IPlaylist, IWidgetElement
    {
        public GameObject navButton;
        public Text headerText;

        void Update()
        {
            // While a test key is held, each frame starts a new one-second linear tween from 0 to
            // 1 (or from 1 to 0), and each tween calls Fade with its current value.
            if (ZionSingleton<ZionController>.Instance.GetKey(ZionKey.TestUnfadeWidget))
            {
                DOTween.To(Fade, 0.0f, 1.0f, 1.0f).SetEase(Ease.Linear);
            }
            else if (ZionSingleton<ZionController>.Instance.GetKey(ZionKey.TestFadeWidget))
            {
                DOTween.To(Fade, 1.0f, 0.0f, 1.0f).SetEase(Ease.Linear);
            }
        }

        public IEnumerator ApplyPlaylistObject(RenderableObject.Playlist pl, string lobbyUrl, MarkupVersion markupVersion, Dictionary<string, object> worldStyle)
        {
            if (headerText != null)
            {
                headerText.text = pl.title;
            }

            for (int i = 0; i < pl.playlistItems.Count; i++)
            {
                // If the pool returns null the item is skipped, but it still counts toward the arc
                // steps below.
                GameObject currentNavButton = ZionSingleton<ZionObjectPool>.Instance.Acquire("NavButton");
                if (currentNavButton != null)
                {
                    currentNavButton.transform.SetParent(this.transform);
                    currentNavButton.transform.localPosition = Vector3.zero;
                    currentNavButton.transform.localRotation = Quaternion.identity;

                    // Setup
                    HeaderItem headerItem = currentNavButton.GetComponent<HeaderItem>();
                    headerItem.playlistItem = pl.playlistItems[i];
                    currentNavButton.name = headerItem.playlistItem.title;

                    // Flag if this is the current, active item
                    if (pl.playlistItems.Count > 1 && String.Equals(lobbyUrl, headerItem.playlistItem.url))
                    {
                        headerItem.activeItem = true;
                    }
                    else
                    {
                        headerItem.activeItem = false;
                    }

                    headerItem.Setup();

                    // Thumbnail
                    headerItem.SetThumbnail(headerItem.playlistItem.thumb, headerItem.playlistItem.thumbActive);
                }

                // Waiting a frame here spreads button creation over one frame per item.
                yield return null;
            }

            ArcLayout arcLayout = this.GetComponent<ArcLayout>();
            arcLayout.steps = pl.playlistItems.Count;
            arcLayout.CollectImmediateChildren(true);
            arcLayout.UpdatePositions();

            NavBar navBar = this.GetComponent<NavBar>();
            // NavBar.Setup records the children's local positions as they stand at this point,
            // which is why it runs after the arc layout calls.
            navBar.Setup(new object[0]);

            ZionSingleton<ZionUpdateUI>.Instance.UpdatePixelsPerUnit(this.transform);
        }

        public IEnumerator SetupWidgetElement(string layout_name, MarkupVersion markupVersion, Dictionary<string, object> styleDict, params object[] data)
        {
            Dictionary<string, object> table = (Dictionary<string, object>)data[0];
            // Below MarkupVersion.v1d2 the widget's key is "name", and from that version on it is
            // "id"; data[0] must be a dictionary that holds that key.
            string nameKey = markupVersion.IsLessThan(MarkupVersion.v1d2) ? "name" : "id";
            this.name = (string)table[nameKey];
            ZionSingleton<ZionLobbyManager>.Instance.AddPlaylist(this.name, this);

            yield return null;
        }

        public void ClearWidget()
        {
            // Walks from the last child down so the remaining indices stay valid if Release
            // detaches the child from this transform.
            for (int i = this.transform.childCount - 1; i > -1; i--)
            {
                Logger.DebugLog("NavPlaylist.ClearWidget(): " + this.transform.GetChild(i).name);
                ZionSingleton<ZionObjectPool>.Instance.Release(this.transform.GetChild(i).gameObject);
            }

			// Unregisters under this.name, which must still be the name SetupWidgetElement
			// registered.
			ZionSingleton<ZionLobbyManager>.Instance.RemovePlaylist(this.name);
        }

        /// <summary>
        /// Every child must carry a HeaderItem, and val is passed straight through as its alpha.
        /// </summary>
        public void Fade(float val)
        {
            for (int i = 0; i < this.transform.childCount; i++)
            {
                HeaderItem headerItem = this.transform.GetChild(i).GetComponent<HeaderItem>();
                headerItem.SetAlpha(val);
            }
        }
    }
}
