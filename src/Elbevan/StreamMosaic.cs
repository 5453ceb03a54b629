/*
 * Builds a free-form mosaic of playlist thumbnails from a list of child templates in the markup,
 * with one game object per child placed and shaped by its own template. DoSetupWidgetElement
 * creates the children and registers the widget with the lobby manager. ApplyPlaylistObject later
 * fills them with playlist items by index and fits the container's collider to the content. Fade
 * and focus both go through UpdateMosaic, which tints every child, marks the mosaic active only at
 * full opacity and shows badges only when it is both focused and active. DoClearWidget releases
 * all children to the pool and unregisters the playlist.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Elbevan
{
	namespace Zion
	{
		public class StreamMosaic : StreamView, IPlaylist
		{
			/// <summary>
			/// Stays -1 until ApplyPlaylist stores the number of playlist items, which can differ
			/// from the number of children.
			/// </summary>
			public int playlistItemCount = -1; // corresponds to stream with playlist
			
			/// <summary>
			/// Children built from markup, in markup order. It stays null until a setup with a
			/// children entry runs. Elements are game objects, cast back in each loop.
			/// </summary>
			private List<object> childGameObjects = null;
			/// <summary>
			/// True only when the last alpha passed to SetActive was exactly 1.
			/// </summary>
			private bool active = false;
            public ZionContainerMosaic zionContainerMosaic;
            private RectTransform backgroundTransform;
			
			void Awake()
			{
				// No children exist yet, so this only sets active from the current fade value.
				Focused(focused);
			}
			
			protected override IEnumerator DoSetupWidgetElement(MarkupVersion markupVersion, Dictionary<string, object> styleDict, params object[] data)
			{
				Logger.DebugLog(">>>>>>>>>>>>>>>>>>> Mosaic setup widget element ");
				
				Dictionary<string, object> table = (Dictionary<string, object>)data[0];

                bool isOldMarkup = markupVersion.IsLessThan(MarkupVersion.v1d2);
				
                string nameKey = isOldMarkup ? "name" : "id";
                // The name key is read without a check here, so it must be present.
                name = (string)table[nameKey];

                SetupHighlightColor(markupVersion, styleDict, table);
                
                SetupTitle(markupVersion, styleDict, table);
                
                zionContainerMosaic.SetMoreButton(SetupMoreButton(markupVersion, styleDict, table), Color.clear);

                // Kept so ApplyPlaylistObject can fit the collider to this background.
                backgroundTransform = SetupContainerBackground(styleDict);

                if (table.ContainsKey("children"))
				{
					List<object> children = (List<object>)table["children"];
					childGameObjects = new List<object>();
					foreach( object child in children )
					{
                        string prototypeObjectName = null;
                        // Each child entry is its own template dictionary, supplying shape,
                        // prototype, position and scale.
                        Dictionary<string, object> templateDict = (Dictionary<string, object>)child;
                        // NOTE: this may return a thumb shape name...
                        string templateShape = SetupShapePrototypeDisplayAsset(markupVersion, templateDict, table, ref prototypeObjectName);
                        Logger.DebugLog("Child template shape " + templateShape + ", prototype: " + prototypeObjectName);
                        Vector3 scale = Vector3.one;
                        Vector3 pos = Vector3.zero;
                        GetPositionAndScale(templateDict, ref pos, ref scale);
						
                        GameObject newEntry = InstantiateChild(prototypeObjectName, templateShape, transform, scale);

						// A zero position leaves the child wherever InstantiateChild placed it.
						if( pos != Vector3.zero )
							newEntry.transform.localPosition = pos;
						
						childGameObjects.Add(newEntry);

                        yield return null;
					}

				}
				
				yield return null;
				
				ZionSingleton<ZionLobbyManager>.Instance.AddPlaylist( name, this );

                // In VR mode the panel is activated as soon as setup finishes.
                if (ZionSingleton<ZionController>.Instance.vrmode)
                {
                    zionContainerMosaic.ActivatePanel(true);
                }
            }
			
			protected override void DoClearWidget()
			{
                // Re-enable the title canvas in case it was disabled by widget markup
                if (titleCanvas != null)
                    titleCanvas.enabled = true;

                headerText.text = string.Empty;
				highlightColor = Color.white;
				
				// Every child of this widget is released to the pool, last first, after any
				// Thumbnail on it is cleaned up.
				for( int i = transform.childCount-1; i >= 0; i-- )
				{
                    GameObject go = transform.GetChild(i).gameObject;
                    Thumbnail thumb = go.GetComponent<Thumbnail>();
                    if (thumb != null)
                        thumb.CleanupWidget();
                    ZionSingleton<ZionObjectPool>.Instance.Release(go);
				}
				if( childGameObjects != null )
					childGameObjects.Clear();

				if (moreButton != null) {
					moreButton = null;
				}
				
				ZionSingleton<ZionLobbyManager>.Instance.RemovePlaylist( name );
			}
			
			/// <summary>
			/// Refreshes tint, activity and badges for the new fade.
			/// </summary>
			public override void SetFade( float val )
			{
				fadeVal = val;
				UpdateMosaic();
			}

            public void Focused(bool focus)
            {
                focused = focus;
                UpdateMosaic();
            }

			public void SetFocus( bool focus )
			{
				if( childGameObjects == null )
					return;
				
				foreach( GameObject go in childGameObjects )
				{	
					ZionNavItem navItem = go.GetComponent<ZionNavItem>();
                    if ( navItem && navItem.badges != null )
						navItem.badges.SetBadgesVisibility( focus && active );
				}
			}
			
			
			/// <summary>
			/// Uses an exact comparison, so an alpha of 0.999 partway through a fade tween leaves
			/// the mosaic inactive. Through SetFocus, an inactive mosaic also hides its badges.
			/// </summary>
			public void SetActive( float alpha )
			{
				active = alpha == 1.0f;
				
				if( childGameObjects != null )
				{
					foreach( GameObject go in childGameObjects )
					{	
						go.GetComponent<ZionNavItem>().SetActive( active );
					}
				}
			}
			
			private void UpdateMosaic()
			{
                // Pure white with the fade as alpha, so the mosaic is active only at fade 1.
                // SetActive runs before SetFocus so badge visibility uses the updated active flag.
                Color color = Color.white;
				color.a *= fadeVal;
				
				if( childGameObjects != null )
				{
					foreach( GameObject go in childGameObjects )
					{	
						go.GetComponent<ZionNavItem>().SetColor( color );
					}
				}

				SetActive( color.a );
				SetFocus( focused );
			}

			public IEnumerator ApplyPlaylistObject( RenderableObject.Playlist pl, string lobbyUrl, MarkupVersion markupVersion, Dictionary<string, object> worldStyle )
			{
                // Runs synchronously, so entries are filled before the collider is fitted to the
                // background.
                ApplyPlaylist(pl, markupVersion, worldStyle);

                // Now that we know the content positions, update the collider extents to match them.
                BoxCollider collider = zionContainerMosaic.GetComponent<BoxCollider>();
                ExpandCollider( collider, backgroundTransform );

                yield return null;
			}

            protected void ApplyPlaylist(RenderableObject.Playlist thePlaylist, MarkupVersion markupVersion, Dictionary<string, object> worldStyle)
            {
                playlist = thePlaylist;

                // Update the row headerText
                if (headerText != null) {
                    headerText.text = playlist.title;	
                }
                
                int itemIndex = 0;
                // Children and items pair one to one by index, stopping at whichever runs out
                // first. With 5 children and 3 items, the first three are filled and the other two
                // are left as they were.
                for (int i = 0; i < childGameObjects.Count; ++i)
                {
                    if (itemIndex >= playlist.playlistItems.Count)
                        break;
                    
                    RenderableObject.PlaylistItem playlistItem = playlist.playlistItems[itemIndex];
                    
                    GameObject entry = (GameObject)childGameObjects[i];
                    
                    ZionNavItem navItem = entry.GetComponent<ZionNavItem>();
                    if (navItem != null) {
                        navItem.url = navItem.GetDisplayAssetUrl(playlistItem.displayAssets, playlistItem.thumb);
                        Logger.DebugLog("setting thumb url: " + navItem.url);
                        
                        navItem.borderColor = highlightColor;
                        
                        navItem.SetTitle(playlistItem.title);

                        navItem.playlistItem = playlistItem;

                        if (navItem.badges != null)
                        {
                            navItem.badges.PopulateBadges(playlistItem.tags, TagBadges.BadgeParentType.playlist, markupVersion, worldStyle, false);
                        }
                    }

                    navItem.SetActive( true );

                    ++itemIndex;
                }

                playlistItemCount = playlist.playlistItems.Count;
           }
		}
	}
}
