using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

namespace Elbevan.Zion {
	//each widget group has a list of widget group item entities that share a common local transform (position, rotation, scale)
	//this is so effects can be applied to many entities - like a group of buttons - at once
	public class WidgetGroup : MonoBehaviour {

		public WidgetRoot parent;
		public List<IWidgetGroupItem> widgetItemListeners = new List<IWidgetGroupItem>();
		public Vector3 inactivePositionOffset = new Vector3(0, 0, 3);
		public float inactiveScale = 1.0f;
		/// <summary>
		/// Index into widgetItemListeners of the item to refocus on Activate; -1 or an out-of-range
		/// index means none.
		/// </summary>
		public int activeWidgetGroupItem = -1;

		private Vector3 activePosition;
		private Vector3 activeScale;
		private bool initialized;
		private bool focused;
		private bool allWidgetGroupItemsActivated;
		private IWidgetGroupItem currentlyActivatedWidgetGroupItem;

		// Use this for initialization
		void Start () {
			ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);
		}

		/// <summary>
		/// Must run before the item focus methods, which do nothing until initialized; the active
		/// transform is recorded from wherever the group sits at that moment.
		/// </summary>
		public void Init() { //just record the original transform of this widget group
			activePosition = transform.localPosition;
			activeScale = transform.localScale;
			initialized = true;
		}

		/// <summary>
		/// Clears items and the init flag but not the focus flags or the current item, which stay
		/// as they were.
		/// </summary>
		public void Clear() {
			activeWidgetGroupItem = -1;
			widgetItemListeners.Clear();
			initialized = false;
		}

		// individual widget group item listeners will call these methods which will trigger widget group behaviors
		public void WidgetGroupFocus() {
			List<WidgetGroup> widgetGroups = parent.widgetGroups;
			// Every other group is pushed back and all its items are focused, which then resets
			// its current item.
			foreach(var widgetGroup in widgetGroups) { //loop through all the widget groups to "focus" this one widget group item and unfocus other all the items in the other widget groups
				if(widgetGroup != this) { //don't run these methods on this item
					widgetGroup.ActivateWidgetGroup(false, 0.5f);
					widgetGroup.ActivateAllWidgetGroupItems(false);
        }
      }
			ActivateWidgetGroup(true, 0.5f);
    }

		public void WidgetGroupItemFocus(IWidgetGroupItem listener) {
			if(initialized) {
				WidgetGroupFocus();
				// After all items were focused, everything except the chosen item is unfocused,
				// even if that item was already current.
				if(allWidgetGroupItemsActivated) { //if all items in this widget group are focused, de-focus all other items except for the one that was clicked
					foreach(IWidgetGroupItem groupItemListener in widgetItemListeners) {
						if(groupItemListener != listener) {
							ActivateWidgetGroupItem(groupItemListener, false);
						}
					}
				}
				else if(currentlyActivatedWidgetGroupItem != null && currentlyActivatedWidgetGroupItem != listener) { //de-focus any other item that's already been focused, if any
					ActivateWidgetGroupItem(currentlyActivatedWidgetGroupItem, false);
				}
				// Skipping an item that is already current avoids focusing it twice.
				if(currentlyActivatedWidgetGroupItem != listener) { //finally focus the selected listener
					ActivateWidgetGroupItem(listener, true);
				}
				allWidgetGroupItemsActivated = false; //set flags and value for currently activated group item to match new focus state
				currentlyActivatedWidgetGroupItem = listener;
			}
		}

		public void WidgetGroupItemFocusCurrent() {
			if(initialized && activeWidgetGroupItem > -1 && activeWidgetGroupItem < widgetItemListeners.Count) {
				//focus on this current item
				WidgetGroupItemFocus(widgetItemListeners[activeWidgetGroupItem]);
			}
		}

		public void ActivateAllWidgetGroups(bool setActive) {
			List<WidgetGroup> widgetGroups = parent.widgetGroups;
			foreach(var widgetGroup in widgetGroups) {
				widgetGroup.ActivateWidgetGroup(setActive, 0.5f);
			}
		}

		public void ActivateAllWidgetGroupItems(bool setActive) {
			// The early return means a call with false after a call with true does nothing until a
			// single item focus clears the flag.
			if(allWidgetGroupItemsActivated) { //prevents this method from running excessively
				return;
			}
			foreach(IWidgetGroupItem item in widgetItemListeners) {
				ActivateWidgetGroupItem(item, setActive);
			}
			allWidgetGroupItemsActivated = true;
			currentlyActivatedWidgetGroupItem = null; //can't have a specific item focused or the others won't focus when clicked
		}

		private void ActivateWidgetGroup(bool setActive, float animTime = 0.5f) { //methods for evaluating parent groups and prioritizing effects on items are managed outside this method
			Collider collider = GetComponent<Collider>();

			// An active group turns its own collider off so the items inside take the pointer; an
			// inactive one turns it on so the whole group can be hit.
			if(setActive) { //move back in front
				transform.DOLocalMove(activePosition, animTime);
				transform.DOScale(activeScale, animTime);
				if(collider != null)
					collider.enabled = false;
				gameObject.BroadcastMessage("OnFocus", null, SendMessageOptions.DontRequireReceiver);
			} else { //move away, don't let user click any more (until they activate this widget group again)
				transform.DOLocalMove(activePosition + inactivePositionOffset, animTime);
				// With the default inactiveScale of 1 an inactive group only moves back by the
				// offset, 3 units in z, and keeps its size.
				transform.DOScale(activeScale * inactiveScale, animTime);
				if(collider != null)
					collider.enabled = true;
				gameObject.BroadcastMessage("OnUnfocus", null, SendMessageOptions.DontRequireReceiver);
			}
		}

		private void ActivateWidgetGroupItem(IWidgetGroupItem groupItem, bool setActive) {
			if(setActive) {
				groupItem.OnWidgetFocus();
			}
			else {
				groupItem.OnWidgetUnfocus();
			}
		}

		/// <summary>
		/// Brings the group forward, focuses all items, then narrows the focus to
		/// activeWidgetGroupItem if that index is valid.
		/// </summary>
		public void Activate () {
			ActivateWidgetGroup(true, 0.5f);
			ActivateAllWidgetGroupItems(true);
			WidgetGroupItemFocusCurrent();
		}

		/// <summary>
		/// Any VR mode change, on or off, resets the group to its active state.
		/// </summary>
		public void OnVRMode(string messageType, Dictionary<string, object> jsonDict) {
			Activate();
		}
	}
}
