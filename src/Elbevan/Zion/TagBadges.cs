/*
 * Places badge images for a list of tags, taking image sources, positions and scales from a world
 * style dictionary. For each tag, the asset class selects the entry keyed ".class" under
 * worldStyle[":tag"], and within it the entry for the parent type; that entry's "src" becomes the
 * badge's key. A badge is copied either from a prebuilt child of bakedBadges whose name equals the
 * class, or from badgePrototype, in which case its texture is downloaded and applied in
 * OnTextureReady. Each PopulateBadges call destroys the previous badges first and ends by making
 * the new ones visible.
 */
using Elbevan;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Elbevan.Zion
{
    public class TagBadges : MonoBehaviour
    {
        /// <summary>
        /// Selects which spot entry of a class style is read: playlist reads "panel-image" and
        /// previewThumb reads "preview-thumb".
        /// </summary>
        public enum BadgeParentType
        {
            playlist,
            previewThumb
        }

        public GameObject badgePrototype;     // generic prototype to instantiate a RawImage
        /// <summary>
        /// Parent of the prebuilt badges, which are looked up by GameObject name.
        /// </summary>
        public GameObject bakedBadges;

        /// <summary>
        /// When true, a texture that arrives later is shown even if badgesVisible is false; it is
        /// set from setActiveByDefault or VR mode.
        /// </summary>
        private bool defaultActive;
        private bool badgesVisible = false;
        private Dictionary<string, GameObject> bakedBadgesDict = new Dictionary<string, GameObject>();
        /// <summary>
        /// Keyed by image source url; it holds only the badges this component created.
        /// </summary>
        private Dictionary<string, GameObject> badges = new Dictionary<string, GameObject>();

        public void PopulateBadges(List<RenderableObject.Tag> tags, BadgeParentType type, MarkupVersion markupVersion, Dictionary<string, object> worldStyle, bool setActiveByDefault = false)
        {
            // The baked lookup is built once, on the first call, so children added later are not
            // seen. Two children with the same name make Add throw ArgumentException.
            if(bakedBadgesDict.Count == 0)
            {
                for (int i = 0; i < bakedBadges.transform.childCount; i++)
                {
                    var badgeGO = bakedBadges.transform.GetChild(i).gameObject;
                    bakedBadgesDict.Add(badgeGO.name, badgeGO);
                }
            }

            ClearBadges();

            Dictionary<string, object> worldTags = null;

            if(worldStyle != null && worldStyle.ContainsKey(":tag"))
            {
                worldTags = (Dictionary<string, object>)worldStyle[":tag"];
            }

            if (badgePrototype != null)
            {
                defaultActive = setActiveByDefault || ZionSingleton<ZionController>.Instance.vrmode;
                // instantiate a new badge for each tag, and get its image
                foreach (RenderableObject.Tag tag in tags)
                {
                    string spotName = string.Empty;
                    switch(type)
                    {
                        case BadgeParentType.playlist:
                            spotName = "panel-image";
                            break;
                        case BadgeParentType.previewThumb:
                            spotName = "preview-thumb";
                            break;
                    }

                    if(spotName == string.Empty)
                    {
                        return;
                    }

                    GameObject newBadge = null;
                    bool shouldGetImage = true;

                    Dictionary<string, object> classStyle = null;
                    string dictKey = null;
                    if(tag.zionAsset != null && tag.zionAsset.ContainsKey("class"))
                    {
                        var asset_class = (string)tag.zionAsset["class"];
                        // For example, class "live" gives the key ".live", so its style is read
                        // from worldStyle[":tag"][".live"].
                        dictKey = string.Format(".{0}", asset_class);
                        if(worldTags != null && worldTags.ContainsKey(dictKey))
                        {
                            classStyle = (Dictionary<string, object>)worldTags[dictKey];
                        }

                        // A prebuilt badge whose name equals the class becomes the template, and
                        // no download is started for it.
                        if(bakedBadgesDict.ContainsKey(asset_class))
                        {
                            newBadge = bakedBadgesDict[asset_class];
                            shouldGetImage = false;
                        }
                    }

                    // With no style entry for the class no badge is placed, even when a prebuilt
                    // one matched; the badge is copied only once it is placed.
                    if(classStyle != null)
                    {
                        if (classStyle.ContainsKey(spotName))
                        {
                            Dictionary<string, object> spotDict = (Dictionary<string, object>)classStyle[spotName];
                            if (spotDict != null)
                            {
                                // A tag whose image source already has a badge in this call
                                // adds none, since badges are keyed by the source.
                                if (spotDict.ContainsKey("src") && !badges.ContainsKey((string)spotDict["src"]))
                                {
                                    string src = (string)spotDict["src"];

                                    // A copy is made of the template, so the prototype and the
                                    // prebuilt badge themselves stay where they are for later
                                    // calls.
                                    newBadge = Instantiate(shouldGetImage ? badgePrototype : newBadge);
                                    newBadge.SetActive(true);
                                    newBadge.transform.SetParent(this.transform);
                                    newBadge.transform.localRotation = Quaternion.identity;
                                    newBadge.transform.localScale = Vector3.one;

                                    if (shouldGetImage)
                                    {
                                        ZionSingleton<ZionDownloadManager>.Instance.DownloadTexture(src, OnTextureReady, false);
                                    }

                                    // Without a "transform" entry, the position stays as SetParent
                                    // left it, keeping the copy's world position. With one, a
                                    // missing "position" means the local origin and a missing
                                    // "scale" leaves the scale at one.
                                    if (spotDict.ContainsKey("transform"))
                                    {
                                        Dictionary<string, object> transformDict = (Dictionary<string, object>)spotDict["transform"];
                                        if (transformDict.ContainsKey("position"))
                                        {
                                            string posStr = (string)transformDict["position"];
                                            newBadge.transform.localPosition = posStr.StringToVector3();
                                        }
                                        else
                                        {
                                            newBadge.transform.localPosition = Vector3.zero;
                                        }

                                        if (transformDict.ContainsKey("scale"))
                                        {
                                            string scaleStr = (string)transformDict["scale"];
                                            newBadge.transform.localScale = scaleStr.StringToVector3();
                                        }
                                    }

                                    // Keyed by the image source so the download callback can find
                                    // the badge.
                                    badges.Add(src, newBadge);
                                }
                            }
                        }
                    }
                }
            }

            // This runs even when nothing was created; badges is then empty and only badgesVisible
            // changes to true.
            SetBadgesVisibility(true);
        }

        /// <summary>
        /// Turns the RawImage and Image on each badge on or off, whichever the badge has, and
        /// records the state for textures that arrive later.
        /// </summary>
        public void SetBadgesVisibility(bool visible)
        {
            foreach (GameObject badge in badges.Values)
            {
                RawImage rawImage = badge.GetComponent<RawImage>();
                if (rawImage != null)
                {
                    rawImage.enabled = visible;
                }

                Image image = badge.GetComponent<Image>();
                if (image != null)
                {
                    image.enabled = visible;
                }
            }

            badgesVisible = visible;
        }

        /// <summary>
        /// Destroys only the badges this component created; the prebuilt ones under bakedBadges are
        /// untouched. Once cleared, a download that finishes for a removed badge finds no entry and
        /// is ignored.
        /// </summary>
        public void ClearBadges()
        {
            foreach (GameObject badge in badges.Values)
            {
                Destroy(badge);
            }

            badges.Clear();

            defaultActive = false;
            badgesVisible = false;
        }

        /// <summary>
        /// Sizes the badge to the texture in pixels, so a 64×32 texture gives a sizeDelta of (64,
        /// 32). The image is shown if defaultActive or badgesVisible is true; since PopulateBadges
        /// ends with SetBadgesVisibility(true), a texture arriving after that call is shown unless
        /// visibility has been turned off.
        /// </summary>
        private void OnTextureReady(string url, Texture tex)
        {
            // A failed download gives a null texture and leaves the badge as it is.
            if (tex != null && badges.ContainsKey(url))
            {
                GameObject badge = badges[url];
                RawImage rawImage = badge.GetComponent<RawImage>();
                RectTransform rectTransform = badge.GetComponent<RectTransform>();
                // Clamp stops edge pixels from wrapping around to the opposite side.
                tex.wrapMode = TextureWrapMode.Clamp;
                rawImage.texture = tex;
                rectTransform.sizeDelta = new Vector2(tex.width, tex.height);
                rawImage.enabled = defaultActive || badgesVisible;
            }
        }
    }
}
