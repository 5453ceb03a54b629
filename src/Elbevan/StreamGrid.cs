/*
 * Builds a scrolling grid of playlist thumbnails from widget markup and lays its rows out along a
 * Bezier curve. DoSetupWidgetElement gives the hidden row prototype one child per column, sets up
 * its arc layout and the curve shape, then registers the widget with the lobby manager.
 * ApplyPlaylist later clones that prototype once per row through AddRow and fills each clone's
 * entries from the playlist in order. UpdateRow places, tints and shows or hides one row from a
 * scroll position. DoClearWidget returns children to the object pool, destroys the rows and
 * unregisters the playlist. Because rows are copies of the prototype, the prototype must be set up
 * before ApplyPlaylist runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;
using DG.Tweening;

namespace Elbevan
{
	namespace Zion
	{
		public class StreamGrid : StreamView
		{
			/// <summary>
			/// Template for every row. AddRow clones it, so each new row gets the entries and
			/// layout the prototype has at clone time.
			/// </summary>
			public GameObject rowPrototype;
			/// <summary>
			/// Offset added to every row's slot in UpdateRow, shifting which rows fall inside the
			/// visible part of the curve.
			/// </summary>
			public int startIndex;
			public float listPosition;
			/// <summary>
			/// Rows created by AddRow, in creation order. UpdateRow indexes into this list and
			/// compares each row with the one before it.
			/// </summary>
			public List<StreamRollerRow> rows = new List<StreamRollerRow>();
			/// <summary>
			/// Number of entries ApplyPlaylist fills per row. DoSetupWidgetElement overwrites it
			/// from markup.
			/// </summary>
			public int columns = 3;
			/// <summary>
			/// Number of positions along the curve. UpdateRow divides the curve into slots-1 equal
			/// steps.
			/// </summary>
			public int slots = 8;

			[Header( "Pathing" )]
			public BezierCurve curve;
			/// <summary>
			/// Sampled by UpdateRow at a row's curve parameter to give the row's color.
			/// </summary>
			public Gradient gradient;
			public Gradient dimGradient;
		
			// Use this for initialization
			public virtual IEnumerator Init( )
			{
                yield return null;
			}
		
			private void Awake()
			{
				// Kept inactive so the template itself never shows. Instantiate copies this state,
				// so new rows start inactive until UpdateRow turns them on.
				rowPrototype.SetActive( false );
			}

			void Update()
			{
				// While a test key is held, a linear two-second tween drives the fade to 1 or to
				// 0.
				if( ZionSingleton<ZionController>.Instance.GetKey( ZionKey.TestUnfadeWidget ) )
					DOTween.To(Fade, 0.0f, 1.0f, 2.0f).SetEase( Ease.Linear );
				else if( ZionSingleton<ZionController>.Instance.GetKey( ZionKey.TestFadeWidget ) )
					DOTween.To(Fade, 1.0f, 0.0f, 2.0f).SetEase( Ease.Linear );
			}
		
			public StreamRollerRow AddRow()
			{
				GameObject row = Instantiate (rowPrototype, transform.position, transform.rotation);
				// Parented without keeping world position, after which the widget's world rotation
				// is copied onto the clone.
				row.transform.SetParent (transform, false);
				row.transform.rotation = transform.rotation;
				StreamRollerRow newRow = row.GetComponent<StreamRollerRow>();
				rows.Add (newRow);
				return newRow;
			}

			public virtual void ClearRows()
			{
				// Each row is moved under the pool's transform and zeroed before Destroy, so it
				// leaves this widget's hierarchy at once even though Unity destroys it only at the
				// end of the frame. The list is then replaced with an empty one.
				for( int i = rows.Count-1; i >= 0; i-- )
				{
					GameObject go = rows[i].gameObject;
					go.transform.SetParent(ZionSingleton<ZionObjectPool>.Instance.transform);
					go.transform.localPosition = Vector3.zero;
					Destroy(go);
				}
				rows = new List<StreamRollerRow>();
			}
		
			protected override IEnumerator DoSetupWidgetElement(MarkupVersion markupVersion, Dictionary<string, object> styleDict, params object[] data)
			{
				// data[0] must be the widget's markup table.
				Dictionary<string, object> table = (Dictionary<string, object>)data[0];

                bool isMarkupVersionLessThan1d2 = markupVersion.IsLessThan(MarkupVersion.v1d2);
                bool isMarkupVersionAtLeast1d2 = !isMarkupVersionLessThan1d2;

                // Markup before 1.2 uses the older keys name, columns, scale, arclayout,
                // beziercurve and unhyphenated curve keys. From 1.2 the keys are id and
                // column-count, layout and curve come from the style dictionary, and curve keys
                // are hyphenated.
                string nameKey = isMarkupVersionLessThan1d2 ? "name" : "id";
				if (table.ContainsKey(nameKey)) {
					name = (string)table[nameKey];
				}

                SetupHighlightColor(markupVersion, styleDict, table);

                SetupThumbBorder(styleDict);

                SetupTitle(markupVersion, styleDict, table);

                string prototypeObjectName = null;
                Dictionary<string, object> templateDict = null;
                if (table.ContainsKey("template"))
                {
                    templateDict = (Dictionary<string, object>)table["template"];
                }
                string templateShape = SetupShapePrototypeDisplayAsset(markupVersion, templateDict, table, ref prototypeObjectName);

                // For 1.2+ with a template, the scale comes from the template and the position
                // read with it is discarded. Otherwise a single scale value in the table is
                // applied on all axes, so scale 0.5 gives (0.5, 0.5, 0.5).
                Vector3 scale = Vector3.one;
                if (isMarkupVersionAtLeast1d2 && templateDict != null)
                {
                    Vector3 pos = Vector3.zero;
                    GetPositionAndScale(templateDict, ref pos, ref scale);
                }
                else if (table.ContainsKey("scale"))
                {
                    float s = Convert.ToSingle(table["scale"], CultureInfo.InvariantCulture);
                    scale = new Vector3(s, s, s);
                }
				
                string columnCountKey = isMarkupVersionLessThan1d2 ? "columns" : "column-count";
                // Defaults to one column when the key is absent.
                int numColumns = table.ContainsKey(columnCountKey) ? Convert.ToInt32(table[columnCountKey], CultureInfo.InvariantCulture) : 1;
				
                // Widgets whose name starts with Panel-Circle always get two columns, whatever the
                // markup says.
                if (name.StartsWith("Panel-Circle"))
                    numColumns = 2;
				
                columns = numColumns;
				
                StreamRollerRow rowProto = rowPrototype.GetComponent<StreamRollerRow>();
                ArcLayout rowLayout = rowProto.GetComponent<ArcLayout>();
				
                // Emptied first so repeated setups do not stack entries on the prototype.
                rowProto.ClearEntries();
				
                for (int i = 0; i < numColumns; i++)
                {
                    // Yields once per child to spread instantiation over frames.
                    yield return null;
					
                    InstantiateChild(prototypeObjectName, templateShape, rowProto.transform, scale);	
                }
				
                // The prototype recollects its children so its entries match the new ones, and
                // clones made later inherit them.
                rowProto.CollectImmediateChildren ();
				
                if (rowLayout)
                {
                    rowLayout.CollectImmediateChildren(true, false);
                    // One arc step per column.
                    rowLayout.steps = numColumns;
                    rowLayout.UpdatePositions ();
                }

                if (isMarkupVersionAtLeast1d2)
                {
                    // Look for arc layout in structured style dictionary
                    if (styleDict.ContainsKey("layout")) {
                        Dictionary<string, object> layout = (Dictionary<string, object>)styleDict["layout"];
                        if (layout.ContainsKey("type")) {
                            string layoutType = (string)layout["type"];
                            if (layoutType == "arc") {
                                // Setup the row layout with the new values only if they are actually in the dictionary
                                rowLayout.JSONSetup(layout);
                                rowLayout.UpdatePositions();
                            }
                        }
                    }
                }
                else // markupVersion < 1.2
                {
                    // Look for arc layout in playlist
                    if (table.ContainsKey("arclayout")) {
                        Dictionary<string,object> arcParams = (Dictionary<string,object>)table["arclayout"];
                        rowLayout.JSONSetup (arcParams);
                        rowLayout.UpdatePositions ();
                    }
                }
				
                yield return null;
				
                Dictionary<string,object> curveParams = null;
                if (isMarkupVersionAtLeast1d2)
                {
                    // Look for bezier curve params in structured style dictionary
                    if (styleDict.ContainsKey("bezier-curve"))
                    {
                        curveParams = (Dictionary<string, object>)styleDict["bezier-curve"];
                    }
                    // For 1.2+ the curve is always reshaped, falling back to defaults when there
                    // is no bezier-curve entry. Older markup reshapes it only when beziercurve is
                    // present.
                    SetupBezierCurveParams(markupVersion, curveParams);
                }
                else // markupVersion < 1.2
                {
                    // Look for bezier curve params in playlist
                    if (table.ContainsKey("beziercurve")) {
                        curveParams = (Dictionary<string,object>)table["beziercurve"];
                        SetupBezierCurveParams(markupVersion, curveParams);
                    }
                }

                SetupSubclassWidgetElement(markupVersion, styleDict, data);
				// Registered under the name set above. DoClearWidget removes it by the same name,
				// so the name must not change in between.
				ZionSingleton<ZionLobbyManager>.Instance.AddPlaylist( name, (IPlaylist)this );

                yield return null;
			}
		
            /// <summary>
            /// Rewrites the first four anchors into a shape symmetric about y=0. The outer ends sit
            /// at ±inactiveSpread and are pushed back by depth, and the inner points sit at
            /// ±activeSpread on z=0. Markup spreads and ramp are halved and depth is used as given,
            /// so active-spread 2 puts points 1 and 2 at y=1 and y=-1. The curve needs at least
            /// four anchor points.
            /// </summary>
            private void SetupBezierCurveParams(MarkupVersion markupVersion, Dictionary<string, object> curveParams)
            {
                BezierPoint[] points = curve.GetAnchorPoints();
                float depth = 3.0f;
                float activeSpread = 0.5f;
                float inactiveSpread = 1.5f;
                float inactiveRamp = 0.5f;

                bool isMarkupVersionLessThan1d2 = markupVersion.IsLessThan(MarkupVersion.v1d2);

                if (curveParams != null) {
                    if (curveParams.ContainsKey("depth")) {
                        depth = Convert.ToSingle (curveParams ["depth"], CultureInfo.InvariantCulture);
                    }
                    string activeSpreadKey = isMarkupVersionLessThan1d2 ? "activespread" : "active-spread";
                    if (curveParams.ContainsKey(activeSpreadKey)) {
						activeSpread = Convert.ToSingle (curveParams [activeSpreadKey], CultureInfo.InvariantCulture) / 2.0f;
					}
                    string inactiveSpreadKey = isMarkupVersionLessThan1d2 ? "inactivespread" : "inactive-spread";
                    if (curveParams.ContainsKey(inactiveSpreadKey)) {
						inactiveSpread = Convert.ToSingle (curveParams [inactiveSpreadKey], CultureInfo.InvariantCulture) / 2.0f;
					}
                    string inactiveRampKey = isMarkupVersionLessThan1d2 ? "inactiveramp" : "inactive-ramp";
                    if (curveParams.ContainsKey(inactiveRampKey)) {
						inactiveRamp = Convert.ToSingle (curveParams [inactiveRampKey], CultureInfo.InvariantCulture) / 2.0f;
					}
				}
				
                points [0].localPosition = new Vector3 (0.0f, inactiveSpread, depth);
				
                points [1].localPosition = new Vector3 (0.0f, activeSpread, 0.0f);
                points [1].handle1 = new Vector3 (0.0f, inactiveRamp, 0.0f);
				
                points [2].localPosition = new Vector3 (0.0f, -activeSpread, 0.0f);
                points [2].handle1 = new Vector3 (0.0f, inactiveRamp, 0.0f);
				
                points [3].localPosition = new Vector3 (0.0f, -inactiveSpread, depth);
				
                curve.SetDirty ();
            }

            /// <summary>
            /// Hook for subclasses, called after the grid is set up and before the playlist is
            /// registered. Empty here.
            /// </summary>
            public virtual void SetupSubclassWidgetElement(MarkupVersion markupVersion, Dictionary<string, object> styleDict, params object[] data)
			{
			}
			
			protected override void DoClearWidget()
			{
                // Re-enable the title canvas in case it was disabled by widget markup
                if (titleCanvas != null)
                    titleCanvas.enabled = true;
				
				StreamRollerRow rowProto = rowPrototype.GetComponent<StreamRollerRow>();
				ArcLayout rowLayout = rowProto.GetComponent<ArcLayout>();
				
				rowLayout.Clear ();
				
				// ROWS MUST BE FIRST CHILD ON STREAMVIEW!
				for( int i = transform.childCount-1; i > 1; i-- )
				{
                    // Children at indices 0 and 1 are kept. Every later child has the Thumbnail on
                    // each of its direct children cleaned up, then is released to the pool.
                    GameObject go = transform.GetChild(i).gameObject;
                    for (int j = 0; j < go.transform.childCount; ++j)
                    {
                        Transform child = go.transform.GetChild(j);
                        Thumbnail thumb = child.GetComponent<Thumbnail>();
                        if (thumb != null)
                            thumb.CleanupWidget();
                    }
                    ZionSingleton<ZionObjectPool>.Instance.Release(go);
				}

                ClearRows();

                ZionSingleton<ZionLobbyManager>.Instance.RemovePlaylist(name);
			}
		
			/// <summary>
			/// Maps the row's slot (startIndex + index - scrollPosition) onto the curve parameter
			/// val = slot/(slots-1). With slots 8, startIndex 0, index 3 and scrollPosition 1, the
			/// slot is 2 and val is 2/7 ≈ 0.29. Rows at val 0, val 1 or beyond are hidden, so both
			/// ends of the curve stay empty.
			/// </summary>
			protected void UpdateRow( int index, float scrollPosition )
			{
				StreamRollerRow row = rows[ index ];
		
				scrollPosition *= -1.0f;
				scrollPosition += startIndex + index;

				float step = 1.0f / (slots-1);
				float val = scrollPosition * step;
				
				if( val <= 0.0f || val >= 1.0f )
					row.gameObject.SetActive( false );
				else
					row.gameObject.SetActive( true );
				
				// activeInHierarchy is also false when a parent is inactive, so such rows are not
				// repositioned.
				if( row.gameObject.activeInHierarchy )
				{
					Vector3 pos = curve.GetPointAt( val );
					Color color = gradient.Evaluate( val );
					// The gradient's alpha is scaled by the widget fade, so alpha 1 at fade 0.5
					// becomes 0.5.
					color.a *= fadeVal;
					
					// When this row would share a z with the previous row (within 0.001), the row
					// whose curve parameter is nearer 0.5 gets the smaller z, offset by 0.001.
					// This reads the previous row's stored position and parameter, so rows must be
					// updated in ascending index order for those values to be current.
					if( index > 0 &&
					    Mathf.Abs( pos.z - rows[index-1].transform.position.z ) < 0.001f )
					{
						bool amClosest = Mathf.Abs( val-0.5f ) < Mathf.Abs( rows[index-1].normalizedScrollPosition-0.5f );
						if( amClosest )
						{
							pos.z = rows[index-1].transform.position.z - 0.001f;
						}
						else
						{
							pos.z = rows[index-1].transform.position.z + 0.001f;
						}
					}
					
					row.normalizedScrollPosition = val;
					row.transform.position = pos;
					
					row.SetColor( color );
					row.SetActive( color.grayscale );
					
					row.SetFocus( focused );
				}
			}
			
			/// <summary>
			/// Creates rowCount rows and fills them left to right with playlist items in order,
			/// yielding after each row and each entry. Unused entries are deactivated: 7 items, 3
			/// columns and 3 rows give rows of 3, 3 and 1 with two hidden entries. Rows beyond the
			/// item count have all their entries deactivated. Each row's entries must hold at least
			/// columns items.
			/// </summary>
			protected IEnumerator ApplyPlaylist( RenderableObject.Playlist thePlaylist, int rowCount, MarkupVersion markupVersion, Dictionary<string, object> worldStyle )
			{
				playlist = thePlaylist;
				
				// Update the row headerText
				if (headerText != null) {
					headerText.text = playlist.title;	
				}
				
				int itemIndex = 0;
				for( int i = 0; i < rowCount; i++ )
				{
					StreamRollerRow row = AddRow();
					
					yield return null;
					
					int j = 0;
					for( ; j < columns; j++ )
					{
						if( itemIndex >= playlist.playlistItems.Count )
							break;
						
						RenderableObject.PlaylistItem playlistItem = playlist.playlistItems[ itemIndex ];
						
						GameObject entry = row.entries[ j ];
						
						ZionNavItem navItem = entry.GetComponent<ZionNavItem>();
						if( navItem != null )
						{
                            navItem.url = navItem.GetDisplayAssetUrl(playlistItem.displayAssets, playlistItem.thumb);
							
							navItem.borderColor = highlightColor;
							
							navItem.SetTitle( playlistItem.title );
							
							navItem.playlistItem = playlistItem;

                            if (navItem.badges != null)
                            {
                                navItem.badges.PopulateBadges(playlistItem.tags, TagBadges.BadgeParentType.playlist, markupVersion, worldStyle, false);
                            }

                            if( navItem.GetComponent<Thumbnail>() != null )
                                navItem.GetComponent<Thumbnail>().showBorder = showThumbBorder;
						}
						
						yield return null;
						
						itemIndex++;
					}
					
					for( ; j < columns; j++ )
					{
						row.entries[ j ].SetActive( false );
						yield return null;
					}
				}
			}
		}
	}
}
