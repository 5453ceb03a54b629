/*
 * Configures a playlist display widget from markup dictionaries. It sets the highlight colour, the
 * thumbnail border, the visibility and size of the background and title canvases, and an optional
 * pooled more-button. It reacts to selection events by opening a more-view dialog or by fetching
 * and entering the playlist's associated lobby, and it reports each of these as a usage message.
 * SetupWidgetElement records the layout name and markup version before handing off to the virtual
 * DoSetupWidgetElement, and ClearWidget drops the playlist before calling DoClearWidget. Helpers
 * acquire pooled children with shape-dependent scales and fit a box collider around child
 * colliders.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using System.Globalization;
using Protocol = Elbevan.Zion.Protocol;
using RenderableObject;

namespace Elbevan.Zion {
public class StreamView : MonoBehaviour, ZionEventInterface, ZionShowModalEventInterface, ZionOpenUrlEventInterface, RenderableObjectReceiver, IWidgetElement {
	
	/// <summary>
	/// Passed to the more-view dialog and read for associatedLobby when opening a URL; ClearWidget
	/// sets it to null.
	/// </summary>
	public RenderableObject.Playlist playlist;
	public Canvas titleCanvas;
	public Canvas backgroundCanvas;
	public Text headerText;
	/// <summary>
	/// Keeps white unless SetupHighlightColor finds its version's key; a missing key leaves the
	/// current value.
	/// </summary>
	public Color highlightColor = Color.white;
	public bool focused;
	public bool showThumbBorder = true;
	/// <summary>
	/// Set together with moreButtonBehaviors in SetupMoreButton; while the behaviors are null,
	/// MoreButtonSelected does nothing.
	/// </summary>
	protected ZionMoreButton moreButton;
	protected ZionBehaviors moreButtonBehaviors;
	protected float fadeVal = 1.0f;
	/// <summary>
	/// Filled only when the table has both "more-button" and "more-view"; otherwise null is what
	/// ShowMoreViewDialog receives.
	/// </summary>
	public Dictionary<string, object> moreViewStructDict;
	public Dictionary<string, object> moreViewStyleDict;
	/// <summary>
	/// Created on the first associated-lobby request and reused after that.
	/// </summary>
	private ZionPlaylistItemReceiver playlistItemReceiver;
	/// <summary>
	/// Both stay empty until SetupWidgetElement runs, and both are sent with every usage message.
	/// </summary>
	public string layoutName = string.Empty;
	public string markupVersion = string.Empty;
	
	/// <summary>
	/// Markup 1.2 or later reads "border-color" from the style; older markup reads "color" from the
	/// table.
	/// </summary>
	protected void SetupHighlightColor( MarkupVersion markupVersion, Dictionary<string, object> styleDict, Dictionary<string, object> table ) {
		bool isLessThan1d2 = markupVersion.IsLessThan( MarkupVersion.v1d2 );
		bool isv1d2OrLater = !isLessThan1d2;
		if( isv1d2OrLater ) {
			if( styleDict.ContainsKey( "border-color" ) ) {
				highlightColor = ((string) styleDict[ "border-color" ]).HexToColor();
			}
		} else if( table.ContainsKey( "color" ) ) {
			highlightColor = ((string) table[ "color" ]).HexToColor();
		}
	}
	
	protected void SetupThumbBorder( Dictionary<string, object> styleDict ) {
		if( styleDict.ContainsKey( "hide-border" ) ) {
			// Casts straight to bool, unlike the Convert.ToBoolean calls elsewhere, so the value
			// must already be a boxed bool.
			showThumbBorder = !((bool) styleDict[ "hide-border" ]);
		} else { // Default
			showThumbBorder = true;
		}
	}
	
	// Check if the background can is hidden via hide-background key else proceed with natural size
	protected RectTransform SetupContainerBackground( Dictionary<string, object> styleDict) {
		// Stays true when the key is absent, and the canvas's enabled state is then left
		// untouched.
		bool isCanvasShowing = true;
		if( styleDict.ContainsKey( "hide-background" ) ) {
			isCanvasShowing = !Convert.ToBoolean( styleDict[ "hide-background" ], System.Globalization.CultureInfo.InvariantCulture);
			backgroundCanvas.enabled = isCanvasShowing;
		}
		
		if( isCanvasShowing && styleDict.ContainsKey( "background" ) ) {
			var backgroundDict = (Dictionary<string, object>) styleDict[ "background" ];
			if( backgroundDict.ContainsKey( "size" ) ) {
				RectTransform backgroundCanvasRectTransform = backgroundCanvas.GetComponent<RectTransform>();
				RectTransform titleCanvasRectTransform = titleCanvas.GetComponent<RectTransform>();

				var size = (string) backgroundDict[ "size" ];
				// Expects exactly "W H". For example, "40 20" gives the background (40,20) and the
				// title (400,200). A double space yields three parts and is ignored.
				var sizeStrings = size.Split( ' ' );
				if( sizeStrings.Length == 2 ) {
					backgroundCanvasRectTransform.sizeDelta = new Vector2( Convert.ToSingle( sizeStrings[ 0 ], System.Globalization.CultureInfo.InvariantCulture), Convert.ToSingle( sizeStrings[ 1 ], System.Globalization.CultureInfo.InvariantCulture) );
					titleCanvasRectTransform.sizeDelta = backgroundCanvasRectTransform.sizeDelta * 10.0f;
				}
			}
		}
		// Returns the background transform whether or not anything was changed.
		return backgroundCanvas.GetComponent<RectTransform>();
	}

	/// <summary>
	/// Same version split as the highlight colour; only the pre-1.2 path checks titleCanvas for
	/// null.
	/// </summary>
	protected void SetupTitle( MarkupVersion markupVersion, Dictionary<string, object> styleDict, Dictionary<string, object> table ) {
		bool isLessThan1d2 = markupVersion.IsLessThan( MarkupVersion.v1d2 );
		bool isv1d2OrLater = !isLessThan1d2;
		
		if( isv1d2OrLater ) {
			if( styleDict.ContainsKey( "hide-title" ) ) {
				titleCanvas.enabled = !Convert.ToBoolean( styleDict[ "hide-title" ], System.Globalization.CultureInfo.InvariantCulture);
			}
		} else if( table.ContainsKey( "hidetitle" ) && titleCanvas != null ) {
			titleCanvas.enabled = !Convert.ToBoolean( table[ "hidetitle" ], System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// The button is pooled only when "more-button" carries "behaviors". It is parented to this
	/// widget's parent rather than to this widget. The return value is the field, so it may hold an
	/// earlier button or null.
	/// </summary>
	protected ZionMoreButton SetupMoreButton( MarkupVersion markupVersion, Dictionary<string, object> styleDict, Dictionary<string, object> table) {
		GameObject moreButtonGameObject = null;
		if ( table.ContainsKey( "more-button" ) ) {
			Dictionary<string, object> moreButtonDict = (Dictionary<string, object>) table[ "more-button" ];
			if( moreButtonDict.ContainsKey( "behaviors" )) {
				moreButtonGameObject = ZionSingleton<ZionObjectPool>.Instance.Acquire("MoreButton");
				moreButtonGameObject.transform.SetParent(transform.parent);
				moreButton = moreButtonGameObject.GetComponentInChildren<ZionMoreButton>();
				moreButton.button.onPointerClickCallback += this.MoreButtonSelected;
				moreButtonBehaviors = new ZionBehaviors( (Dictionary<string, object>)moreButtonDict[ "behaviors" ]);
				if( styleDict.ContainsKey( "more-button" ) ) {
					Dictionary<string, object> moreButtonStyleDict = (Dictionary<string, object>) styleDict[ "more-button" ];
					if( moreButtonStyleDict.ContainsKey( "transform" ) ) {
						Dictionary<string, object> transformDict = (Dictionary<string, object>) moreButtonStyleDict[ "transform" ];
						if( transformDict.ContainsKey( "position" )) {
							string pos = (string) transformDict[ "position" ];
							moreButtonGameObject.transform.localPosition = pos.StringToVector3();
						}
					}
					if( moreButtonStyleDict.ContainsKey( "icon" )) {
						// The icon name is lowercased before Enum.Parse, so it must match a
						// lowercase enum member, and an unknown name throws.
						moreButton.buttonStyle = (ZionMoreButton.MoreButtonStyle) Enum.Parse( typeof( ZionMoreButton.MoreButtonStyle ), ((string) moreButtonStyleDict[ "icon" ]).ToLower() );
					}
				}
			}
			if( table.ContainsKey( "more-view" ) ) {
				moreViewStructDict = (Dictionary<string,object>) table[ "more-view" ];
				// The style indexer throws KeyNotFoundException when the table has "more-view" but
				// the style does not.
				moreViewStyleDict = (Dictionary<string,object>) styleDict[ "more-view" ];
			}
		}
		return moreButton;
	}
	
	/// <summary>
	/// Registered as the button's click callback; it sends an OnSelect event with this view as
	/// source to the stored behaviors.
	/// </summary>
	private void MoreButtonSelected( ZionButton button ) {
		if( moreButtonBehaviors != null ) {
			if( button.GetComponent<ZionMoreButton>() != null ) {
				button.GetComponent<ZionMoreButton>().HideLabel(null);
			}
			ZionEvent ev = new ZionEvent();
			ev.type = ZionEvent.OnSelectEvent;
			ev.source = this;
			moreButtonBehaviors.HandleEvent( ev );
		}
	}
	
	public void ShowModalEventPresentDialog(string whichDialog) {
   		// Only the "more-view" dialog name is acted on; any other name is ignored.
   		if(whichDialog == "more-view") {
	   		ZionSingleton<ZionLobbyManager>.Instance.ShowMoreViewDialog(moreViewStructDict, moreViewStyleDict, playlist);
			ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams( ZionMessageFormat.UsageEventClick, 
				ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionShowMore,
				ZionMessageFormat.UsageInfoTarget, whichDialog,
				ZionMessageFormat.UsageInfoLayoutName, layoutName,
				ZionMessageFormat.UsageInfoMarkupVersion, markupVersion);
		}
	}

	public void OpenUrlEventOpenUrl(string param) {
		// Only this literal parameter is handled. The receiver is built with this view as its
		// target, and the fetch passes false.
		if(param == "playlist.associatedLobby") {
			// Open the associated lobby
			var lobby = playlist.associatedLobby;
			var item = new PlaylistItem();
			item.url = lobby;
			if(playlistItemReceiver == null) {
				playlistItemReceiver = new ZionPlaylistItemReceiver(this);
			}
			playlistItemReceiver.FetchPlaylistItem(item, false);
			ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams( ZionMessageFormat.UsageEventClick, 
				ZionMessageFormat.UsageAction, ZionMessageFormat.UsageActionShowMore,
				ZionMessageFormat.UsageInfoTarget, lobby,
				ZionMessageFormat.UsageInfoLayoutName, layoutName,
				ZionMessageFormat.UsageInfoMarkupVersion, markupVersion);
		}
	}

	// Functions for RenderableObjectReceiver
	public void OnRenderableObjectReady(RenderableObject.RenderableObject obj) {
		// Objects that are not lobbies are ignored; a lobby is entered first, and then the loading
		// display is hidden.
		if (obj.type == Protocol.TypeLobby) {
			ZionSingleton<ZionLobbyManager>.Instance.EnterLobby((RenderableObject.Lobby)obj, true);
			ZionSingleton<ZionGaze>.Instance.ShowLoading(false, false);
		}
    }

	// Returns the shape to create
	protected string SetupShapePrototypeDisplayAsset(MarkupVersion markupVersion, Dictionary<string, object> templateDict, Dictionary<string, object> table, ref string prototypeObjectName) {
		// Get our settings from the template
		bool isLessThan1d2 = markupVersion.IsLessThan(MarkupVersion.v1d2);
		// Shape starts as "rect". Before 1.2, an object name beginning "Panel-Circle" selects
		// circle. From 1.2, diorama and parallax-thumb keep rect, and any other type uses
		// Panel-Image with an optional "shape". Without "type", prototypeObjectName keeps the
		// caller's value.
		string templateShape = "rect";
		if(isLessThan1d2) {
			if (this.name.StartsWith("Panel-Circle")) {
				templateShape = "circle";
				prototypeObjectName = "Panel-Image";
			} else {
				templateShape = "rect";
				prototypeObjectName = "Panel-Image";
			}
		} else if(templateDict != null) {
			if (templateDict.ContainsKey("type")) {
				string type = ((string) templateDict["type"]).ToLower();
				if(type == "diorama") {
					prototypeObjectName = "Diorama";
				} else if(type == "parallax-thumb") {
					prototypeObjectName = "ParallaxThumb";
				} else {
					prototypeObjectName = "Panel-Image";
					// use the shape
					if(templateDict.ContainsKey("shape")) {
						templateShape = ((string) templateDict["shape"]).ToLower();
					}
				}
			} 
		} else { // default
			prototypeObjectName = "Panel-Image";
			templateShape = "rect";
		}
		return templateShape;
	}

	// Get translate and scale on this container widget
	protected void GetPositionAndScale(Dictionary<string, object> templateDict, ref Vector3 pos, ref Vector3 scale) {
		// Resetting first makes missing keys give position zero and unit scale.
		pos = Vector3.zero;
   		scale = Vector3.one;
   		if(templateDict.ContainsKey("style")) {
   			Dictionary<string, object> style = (Dictionary<string, object>) templateDict["style"];
    		if( style.ContainsKey( "transform" ) ) {
    			Dictionary<string, object> transformDict = (Dictionary<string, object>) style[ "transform" ];

    			if(transformDict.ContainsKey( "position" ) ) {
    				string posStr = (string) transformDict[ "position" ];
    				pos = posStr.StringToVector3();
    			}
    			if(transformDict.ContainsKey( "scale" )) {
    				string scaleStr = (string) transformDict[ "scale" ];
    				scale = scaleStr.StringToVector3();
    			}
    		}
    	}
	}

	// Instantiate/acquire a GameObject from our ZionObjectPool
	protected GameObject InstantiateChild(string prototypeObjectName, string templateShape, Transform parentTransform, Vector3 scale) {
		// templateShape must name a Thumbnail.BorderShape member such as "circle", "rect" or
		// "tallrect", or Enum.Parse throws.
		var newItem = ZionSingleton<ZionObjectPool>.Instance.Acquire(prototypeObjectName);
		newItem.transform.SetParent(parentTransform);

		Thumbnail thumb = newItem.GetComponent<Thumbnail>();
		if(thumb != null) {
		    thumb.shape = (Thumbnail.BorderShape)Enum.Parse(typeof(Thumbnail.BorderShape), templateShape);
		    switch(thumb.shape) {
		    	case Thumbnail.BorderShape.circle:
		    		// Each shape gets a fixed base scale that is then multiplied; for example,
		    		// rect (10,6,1) times scale (2,2,1) gives (20,12,1).
		    		newItem.transform.localScale = new Vector3(6.0f, 6.0f, 1.0f); // Compensate for different methods of scaling
		    		break;
		    	case Thumbnail.BorderShape.rect:
		    		newItem.transform.localScale = new Vector3(10.0f, 6.0f, 1.0f); // Compensate for different methods of scaling
		    		break;
		    	case Thumbnail.BorderShape.tallrect:
		    		newItem.transform.localScale = new Vector3(3.36f, 6.0f, 1.0f); // Compensate for different methods of scaling
		    		break;
			    
			    default:
			    	break;
		    }
		}
		// Only an all-zero vector skips the multiply; a scale with a single zero component still
		// flattens that axis.
		if(scale != Vector3.zero) {
			newItem.transform.localScale = new Vector3(newItem.transform.localScale.x * scale.x, 
       								  newItem.transform.localScale.y * scale.y,
       								  newItem.transform.localScale.z * scale.z);
		}
		
		if(thumb != null) {
			// Recorded after scaling, so the hover effect starts from the final size.
			thumb.originalScale = newItem.transform.localScale;
			thumb.SetHoverScale(0.3f);
		}

		// Ensure each thumbnail is active.
		newItem.SetActive(true);
		return newItem;
	}

	/// <summary>
	/// The names are stored before subclass setup runs, so the usage messages it triggers carry
	/// them.
	/// </summary>
	public IEnumerator SetupWidgetElement(string layout_name, MarkupVersion markup_version, Dictionary<string, object> styleDict, params object[] data) {
		layoutName = layout_name;
		markupVersion = markup_version.GetVersionString();
		yield return DoSetupWidgetElement(markup_version, styleDict, data);
	}

	/// <summary>
	/// The base version waits one frame and does nothing; subclasses override it.
	/// </summary>
	protected virtual IEnumerator DoSetupWidgetElement(MarkupVersion markupVersion, Dictionary<string, object> styleDict, params object[] data) {
		yield return null;
	}

    public void ClearWidget() {
		playlist = null;
		DoClearWidget();
	}

	protected virtual void DoClearWidget() {
	}
	
	public void Fade(float val) {
		// Exact equality, so any value below 1.0 hides the title.
		bool showTitle = (val == 1.0f);
		SetFade(val);
		if(titleCanvas != null) {
			titleCanvas.enabled = showTitle;
		}
	}
	
	public virtual void SetFade(float val) {
		
	}

//  ExpandCollider - calculates appropriate collider
//	- 	Without a rectTransform, we will find the bounds of the canvas, and perform an inverse transform on all gameobjects to be encapsulated.
//		Debug cubes displayed in scene view are axis-aligned; this will result in a feature mismatch in attaching box colliders
//		onto objects with extreme (0, 90, 180, 270) rotations. We solve it by creating our bounding boxes and then inverse transform,
//		centering and offsetting by relative scale
// 	-	With a rectTransform, we will infer size and collider center by the rectTransform's sizeDelta and position
	protected void ExpandCollider(BoxCollider collider, RectTransform rectTransform = null) {
		if( collider != null) {
			if (rectTransform == null) {
				// Inactive children are excluded. The average divides by Length - 1, which counts
				// the target collider itself among the children.
				Collider[] children = this.GetComponentsInChildren<Collider>(false);
				if(children.Length == 0) {
					return;
				}
				// Rotation is cleared so world bounds line up with local axes; it is restored at
				// the end of this branch.
				Quaternion rot = this.transform.rotation;
				this.transform.rotation = Quaternion.identity;
				Vector3 center = Vector3.zero;
				foreach (Collider child in children) {
					if(child != collider) {
						center += child.bounds.center;
					}
				}
				if(children.Length > 1) {
					center = center/(children.Length - 1);
				}
				Bounds bounds = new Bounds(center, Vector3.zero);
				
				foreach (Collider child in children) {
					if(child != collider) {
						bounds.Encapsulate(child.bounds);
					}
				}
				
				collider.center = transform.InverseTransformPoint(bounds.center);
				collider.size = transform.InverseTransformVector(bounds.size);

				// Depth is flattened to 0.1 and pushed forward; for example, a depth of 2 gives
				// center z 1.1 and size z 0.1.
				float offsetZ = (collider.size.z/2.0f) + 0.1F;
				collider.center = new Vector3(collider.center.x, collider.center.y, offsetZ);
				collider.size = new Vector3(collider.size.x, collider.size.y, 0.1F);

				this.transform.rotation = rot;
			} else {
				// With a RectTransform, the center is its local position and the depth is zero.
				collider.center = rectTransform.localPosition;
				collider.size = new Vector3(rectTransform.sizeDelta.x, rectTransform.sizeDelta.y, 0);
			}
		}
	}

}

}
