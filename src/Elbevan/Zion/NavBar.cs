/*
 * Collapses a row of header items into a stack and spreads them back out, animating with DOTween.
 * Setup records each child's local position and rotation and notes whether any child's HeaderItem
 * is flagged active. UpdateHeaderItemPositions later tweens children to the origin or back to
 * those records by child index, so the children must stay the same and in the same order between
 * Setup and the tweens. Focus, unfocus and the VR mode message all drive it with the default
 * one-second duration.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Elbevan.Zion
{
    public class NavBar : MonoBehaviour, IWidgetSubLayout
    {
        /// <summary>
        /// Set by Setup and cleared by ClearLayout; while false, UpdateHeaderItemPositions does
        /// nothing.
        /// </summary>
        private bool hasActiveItem = false;
        /// <summary>
        /// These graphics fade out on collapse and back in on expand.
        /// </summary>
        public List<Graphic> headerGraphics = new List<Graphic>();
        /// <summary>
        /// Indexed by child index as captured in Setup. Setup appends without clearing, so
        /// ClearLayout must run before a second Setup, or index i would read the first layout's
        /// entries.
        /// </summary>
        private List<Vector3> headerItemPositions = new List<Vector3>();
        private List<Vector3> headerItemRotations = new List<Vector3>();

        // Use this for initialization
        void Start()
        {
            // Registers for the VR mode message, which expands the bar when it arrives.
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);
        }

        // IWidgetSubLayout
        public void Setup(params object[] data)
        {
            Logger.DebugLog("NavBar.Setup, # of children: " + this.transform.childCount);
            // This ends true only if at least one child has a HeaderItem with activeItem set; a
            // bar with no active item never moves.
            hasActiveItem = false;
            for (int i = 0; i < this.transform.childCount; i++)
            {
                headerItemPositions.Add(this.transform.GetChild(i).localPosition);
                headerItemRotations.Add(this.transform.GetChild(i).localRotation.eulerAngles);

                HeaderItem headerItem = this.transform.GetChild(i).GetComponent<HeaderItem>();
                if (headerItem != null && headerItem.activeItem == true)
                {
                    hasActiveItem = true;
                }
            }
        }

        public void ClearLayout()
        {
            Logger.DebugLog("NavBar.Clear()");
            headerItemPositions.Clear();
            headerItemRotations.Clear();
            hasActiveItem = false;
        }

        /// <summary>
        /// Does nothing unless there are at least two children and Setup found an active item.
        /// Collapse (true) moves every child to local zero with zero rotation and turns off its
        /// collider; expand moves each child back to its recorded position and rotation. The active
        /// item gets a z offset of -0.1 in both cases, so when collapsed it sits at (0, 0, -0.1)
        /// while the others stack at the origin.
        /// </summary>
        public void UpdateHeaderItemPositions(bool collapse, float time = 1.0f)
        {
            if (this.transform.childCount > 1 && hasActiveItem)
            {
                for (int i = 0; i < this.transform.childCount; i++)
                {
                    Transform headerItem = this.transform.GetChild(i);

                    Vector3 pos = collapse ? Vector3.zero : headerItemPositions[i];

                    // Check if this item is the "selected"/active category and offset position for active highlight e.g. shadow/underline
                    HeaderItem headerItemData = headerItem.GetComponent<HeaderItem>();
                    if (headerItemData != null && headerItemData.activeItem)
                    {
                        if (collapse)
                        {
                            pos += new Vector3(0, 0, -0.1f);
                        }
                        else
                        {
                            pos += new Vector3(0, 0, -0.1f);
                        }
                    }

                    if (headerGraphics.Count > 0)
                    {
                        foreach (var headerGraphic in headerGraphics)
                        {
                            // The fade takes 0.25 s and ignores time scale, whatever the move
                            // duration.
                            headerGraphic.CrossFadeAlpha(collapse ? 0f : 1f, 0.25f, true);
                        }
                    }

                    if (collapse)
                    {
                        // Every child is expected to have a Collider; it is turned off at once so
                        // collapsed items cannot be hit.
                        headerItem.GetComponent<Collider>().enabled = false;
                        headerItem.transform.DOLocalMove(pos, time);
                        headerItem.transform.DOLocalRotate(Vector3.zero, time);

                        // Do not need name on active category when collapsed
                        if (headerItemData != null && !headerItemData.activeItem)
                        {
                            // Non-active items hide their label in half the move time, while the
                            // active item keeps its label.
                            headerItemData.SetActive(false, time / 2);
                        }
                    }
                    else
                    {
                        // With gaze-timeout selection on, the collider comes back only when the
                        // move tween completes, so an item cannot be gaze-selected while it is
                        // still moving; otherwise the collider comes back immediately.
                        if (ZionSingleton<ZionController>.Instance.IsGazeTimeoutSelectionActive())
                        {
                            headerItem.transform.DOLocalMove(pos, time).OnComplete(() => EnableCollider(headerItem));
                        }
                        else
                        {
                            headerItem.transform.DOLocalMove(pos, time);
                            EnableCollider(headerItem);
                        }

                        headerItem.transform.DOLocalRotate(headerItemRotations[i], time);

                        if (headerItemData != null)
                            headerItemData.SetActive(true, time / 2);
                    }
                }
            }
        }

        public void OnFocus()
        {
            UpdateHeaderItemPositions(false);
        }

        public void OnUnfocus()
        {
            UpdateHeaderItemPositions(true);
        }

        public void OnVRMode(string messageType, Dictionary<string, object> jsonDict)
        {
            UpdateHeaderItemPositions(false);
        }

        /// <summary>
        /// Only non-active items in a bar of more than one child get their collider back, so the
        /// active item's collider stays as collapse left it.
        /// </summary>
        private void EnableCollider(Transform item)
        {
            HeaderItem headerItem = item.GetComponent<HeaderItem>();
            if (headerItem != null && this.transform.childCount > 1 && !headerItem.activeItem)
            {
                item.GetComponent<Collider>().enabled = true;
            }
        }
    }
}
