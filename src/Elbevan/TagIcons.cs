/*
 * Builds a row of preview icons under this object from a list of tags, styled by the world's
 * ":tag" style dictionary. PopulateIcons first destroys the previous icons through ClearIcons,
 * then for each tag whose ".class" style has a preview-icon it copies either a baked child of
 * bakedIcons named like the class or the iconPrototype, parents the copy here and records it with
 * its src and priority. Prototype copies get their picture later, when the download manager calls
 * OnTextureReady with the URL, which is matched against the recorded tags. After building, the
 * list is sorted by priority and the icons reordered so sibling order follows ascending priority.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace Elbevan
{
    namespace Zion
    {
        public class TagIcons : MonoBehaviour
        {
            /// <summary>
            /// Template copied for tags with no matching baked icon; when null, PopulateIcons only
            /// clears the old icons and builds nothing.
            /// </summary>
            public GameObject iconPrototype;
            /// <summary>
            /// Parent whose children are matched by their object name against a tag's class.
            /// </summary>
            public GameObject bakedIcons;
            /// <summary>
            /// One shown icon, its source URL used to match texture callbacks, and its sort
            /// priority.
            /// </summary>
            class PreviewTag
            {
                public string URL;
                public int priority;
                public GameObject gameobject;

                public PreviewTag(string url, int pri, GameObject go)
                {
                    URL = url;
                    priority = pri;
                    gameobject = go;
                }
            }

            /// <summary>
            /// Icons currently shown; they are owned here and destroyed by ClearIcons.
            /// </summary>
            private List<PreviewTag> tags = new List<PreviewTag>();

            private Dictionary<string, GameObject> bakedIconsDict = new Dictionary<string, GameObject>();

            /// <summary>
            /// Ascending order, e.g. priorities 5, -1, 2 end up as -1, 2, 5; List.Sort is not
            /// stable, so equal priorities may come out in any order.
            /// </summary>
            private static System.Comparison<PreviewTag> byPriority = (PreviewTag t1, PreviewTag t2) =>
                    {
                        return t1.priority.CompareTo(t2.priority); // lowest to highest
                    };

            public void PopulateIcons(List<RenderableObject.Tag> tagsList, MarkupVersion markupVersion, Dictionary<string, object> worldStyle) // priority, title, description
            {
                // populate dictionary if empty
                if (bakedIconsDict.Count == 0)
                {
                    // Filled only while the dictionary is empty; child names must be unique, since
                    // Dictionary.Add throws on a repeated key.
                    for (int i = 0; i < bakedIcons.transform.childCount; i++)
                    {
                        GameObject icon = bakedIcons.transform.GetChild(i).gameObject;
                        bakedIconsDict.Add(icon.name, icon);
                    }
                }
            
                // Old icons are removed before rebuilding, so repeated calls don't stack icons.
                ClearIcons();
                Dictionary<string, object> worldTag = null;
                if (worldStyle != null && worldStyle.ContainsKey(":tag"))
                {
                    worldTag = (Dictionary<string, object>)worldStyle[":tag"];
                }

                if (iconPrototype != null)
                {

                    foreach (RenderableObject.Tag tag in tagsList)
                    {
                        GameObject icon = null;
                        bool isTexture = true;
                        Dictionary<string, object> srcWorldDictionary = null;
                        string classCheck = null;
                        // if there's a class matching in baked in icon, use that instead
                        if (tag.zionAsset != null && tag.zionAsset.ContainsKey("class"))
                        {
                            string tagName = (string)tag.zionAsset["class"];
                        
                            // check for world or global tag styling
                            classCheck = "." + tagName;
                            if (worldTag != null && worldTag.ContainsKey(classCheck))
                            {
                                srcWorldDictionary = (Dictionary<string, object>)worldTag[classCheck];
                            }

                            // build tag
                            if (bakedIconsDict.ContainsKey(tagName))
                            {
                                // The baked icon itself is never shown; only a copy made below is.
                                icon = bakedIconsDict[tagName];
                                isTexture = false;
                            }
                        }


                        // A tag is shown only when its world style has a preview-icon with a src,
                        // even when a baked icon matches; the icon is copied only once it is shown.
                        if (srcWorldDictionary != null && srcWorldDictionary.ContainsKey("preview-icon"))
                        {
                            Dictionary<string, object> previewIcon = (Dictionary<string, object>)srcWorldDictionary["preview-icon"];
                            if (previewIcon != null && previewIcon.ContainsKey("src"))
                            {
                                if (isTexture)
                                {
                                    ZionSingleton<ZionDownloadManager>.Instance.DownloadTexture((string)previewIcon["src"], OnTextureReady, false);
								}

                                // Priority defaults to 0; numbers and numeric strings both
                                // convert, with invariant culture so parsing doesn't depend on the
                                // device locale.
                                int pri = 0;
                                if (previewIcon.ContainsKey("priority"))
                                {
                                    pri = Convert.ToInt32(previewIcon["priority"], CultureInfo.InvariantCulture);
                                }

                                icon = Instantiate<GameObject>(isTexture ? iconPrototype : icon);

                                // The copy takes the source's active state, so it is activated
                                // explicitly.
                                icon.SetActive(true);
                                if (!isTexture)
                                {
                                    RectTransform rt = icon.GetComponent<RectTransform>();
                                    // The width ratio comes from the baked icon's size; with size
                                    // (40, 20) and minHeight 10, minWidth becomes 20.
                                    float widthOver = rt.rect.width / rt.rect.height;
                                    LayoutElement le = icon.GetComponent<LayoutElement>();
                                    le.minWidth = widthOver * le.minHeight;
                                    le.preferredWidth = le.minWidth;
                                    le.preferredHeight = le.minHeight;

                                    Image image = icon.GetComponent<Image>();
                                    // Baked copies show through their Image rather than a
                                    // downloaded texture.
                                    image.enabled = true;
                                }
                                // SetParent keeps the world transform by default, so the local
                                // scale, rotation and position are reset to sit cleanly under this
                                // object.
                                icon.transform.SetParent(this.transform);
                                icon.transform.localScale = Vector3.one;
                                icon.transform.localRotation = Quaternion.identity;
                                icon.transform.localPosition = Vector3.zero;

                                tags.Add(new PreviewTag((string)previewIcon["src"], pri, icon));
                            }
                        }
                    }


                    tags.Sort(byPriority);

                    foreach (PreviewTag previewTag in tags)
                    {
                        // Moving each icon to the end in sorted order leaves them in ascending
                        // priority after any other children.
                        previewTag.gameobject.transform.SetAsLastSibling(); // shove to end to arrange in proper order
                    }
                }
            }

            /// <summary>
            /// Destroys every recorded icon and empties the list; Unity's Destroy takes effect at
            /// the end of the frame.
            /// </summary>
            public void ClearIcons()
            {
                foreach (PreviewTag tag in tags)
                {
                    GameObject.Destroy(tag.gameobject);
                }
                tags.Clear();
            }

            void OnTextureReady(string url, Texture tex)
            {
                // A failed download gives a null texture and leaves the icons blank.
                if (tex == null) return;
                foreach (PreviewTag tag in tags)
                {
                    // Every tag with a matching URL receives the texture.
                    if (tag.URL == url)
                    {
                        LayoutElement le = tag.gameobject.GetComponent<LayoutElement>();
                        // Width follows the texture's aspect ratio, e.g. a 128x64 texture with
                        // minHeight 20 gives minWidth 40.
                        le.minWidth = ((float)tex.width) / ((float)tex.height) * le.minHeight;
                        RawImage target = tag.gameobject.GetComponent<RawImage>();
                        target.texture = tex;
                        target.enabled = true;
                    }
                }
            }
        }
    }
}
