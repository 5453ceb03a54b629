/*
 * Builds the lobby scene from a parsed markup table that holds a "structure" map of named objects
 * and a "style" map keyed by "#" plus a name. ProcessWorld walks the world's child names in order.
 * For each one, ParseWorldObject spawns a layout through the WidgetRoot, applies its style, spawns
 * its widgets with ProcessWidget and links them into the layout's WidgetGroup. Because iterators
 * cannot return values, ParseWorldObject reports success through the shared parseWorldObjectResult
 * field, which ProcessWorld reads right after that nested coroutine finishes. After the children,
 * an optional global navigation block configures the lobby's gallery scroll, and an optional mono
 * offset is copied to the lobby manager.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System;
using UnityEngine;

namespace Elbevan.Zion
{
    public class WidgetLayoutJML2
    {
        /// <summary>
        /// Style table from the current ProcessWorld call; its entries are keyed "#" plus an object
        /// name and are read only through GetStyle.
        /// </summary>
        private Dictionary<string, object> style;
        /// <summary>
        /// Structure table from the current ProcessWorld call, mapping object names to their
        /// definitions; its "world" entry lists the top-level names. GetStructure writes an "id"
        /// entry into these definitions in place.
        /// </summary>
        private Dictionary<string, object> structure;
        private WidgetRoot widgetRoot;
        /// <summary>
        /// Outcome of the most recent ParseWorldObject run; it is only meaningful once that
        /// coroutine has finished.
        /// </summary>
        private bool parseWorldObjectResult;

        public WidgetLayoutJML2(WidgetRoot root)
        {
            widgetRoot = root;
        }

        /// <summary>
        /// Runs as a coroutine, so a caller must yield or start it for anything to be built. A
        /// missing "structure", "style" or "world" entry ends it without building anything.
        /// </summary>
        public IEnumerator ProcessWorld(Dictionary<string, object> table)
        {
            bool success = false;
            if (table.ContainsKey("structure") == false)
            {
                success = false;
            }
            else if (table.ContainsKey("style") == false)
            {
                success = false;
            }
            else
            {
                structure = (Dictionary<string, object>)table["structure"];
                style = (Dictionary<string, object>)table["style"];
                if (structure.ContainsKey("world") == false)
                {
                    success = false;
                }
                else
                {
                    success = false;
                    Dictionary<string, object> world = (Dictionary<string, object>)structure["world"];
                    if (world.ContainsKey("children"))
                    {
                        // Child entries are object names as strings. A name that is not a key of
                        // structure makes ParseWorldObject fail, and the loop stops with the
                        // objects already built left in place.
                        List<object> children = (List<object>)world["children"];
                        foreach (object child in children)
                        {
                            string objName = (string)child;

                            // Yielding the nested IEnumerator makes Unity run ParseWorldObject to
                            // completion before this line continues, so the result field read next
                            // belongs to this child.
                            yield return ParseWorldObject(objName);

                            success = parseWorldObjectResult;

                            if (success == false)
                            {
                                break;
                            }

                            // Two frames pass between objects, which spreads the spawning work
                            // across frames.
                            yield return null;
                            yield return null;
                        }
                    }

                    // The gallery scroll is configured only when every child parsed. With no
                    // "children" entry, success stays false, so a "global-nav" block is then
                    // ignored and the gallery scroll is hidden.
                    if (success && world.ContainsKey("global-nav"))
                    {
                        Dictionary<string, object> globalNav = (Dictionary<string, object>)world["global-nav"];
                        success = ParseGalleryScroll(globalNav);
                    }
                    else
                    {
                        var galleryScroll = ZionSingleton<ZionLobbyManager>.Instance.galleryScroll;
                        if (galleryScroll)
                        {
                            galleryScroll.gameObject.SetActive(false);
                        }
                        // With no gallery navigation active, the device's rotation clamp goes back
                        // to its default.
                        ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().ResetClampRotationDegrees();
                    }

                    if (world.ContainsKey("mono-offset"))
                    {
                        Dictionary<string, object> offsetDict = (Dictionary<string, object>) world["mono-offset"];
                        if (offsetDict.ContainsKey("transform"))
                        {
                            Dictionary<string, object> transformDict = (Dictionary<string, object>) offsetDict["transform"];
                            // HACK: Reusing JSONTransform for simplicity
                            JSONTransform monoOffsetTransform = JSONTransform.SetupTransform(transformDict);
                            // Only the parsed position is kept; the rest of the transform is
                            // discarded.
                            ZionSingleton<ZionLobbyManager>.Instance.monoOffset = monoOffsetTransform.position.Value;
                        }
                    }
                    else
                    {
                        // Without a "mono-offset" block the offset is cleared to zero rather than
                        // left at its previous value.
                        ZionSingleton<ZionLobbyManager>.Instance.monoOffset = Vector3.zero;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the "gallery-scroll" block of the global navigation to the lobby's gallery
        /// scroll and shows or hides it. It returns true when no gallery scroll object exists or
        /// when the block is absent. It returns false only when the block exists but has no
        /// "behaviors". In both of the last two cases the scroll is hidden and the rotation clamp
        /// is reset.
        /// </summary>
        bool ParseGalleryScroll(Dictionary<string, object> containerDict)
        {
            bool result = true;
            bool enabled = false;

            var galleryScroll = ZionSingleton<ZionLobbyManager>.Instance.galleryScroll;
            if (!galleryScroll)
            {
                return true;
            }
            // The layout name and markup version are stamped before any parsing, so they are set
            // even when the scroll ends up hidden.
            galleryScroll.layoutName = widgetRoot.layoutName;
            galleryScroll.markupVersion = widgetRoot.markupVersion.GetVersionString();

            if (containerDict.ContainsKey("gallery-scroll"))
            {
                Dictionary<string, object> galleryScrollDict = (Dictionary<string, object>)containerDict["gallery-scroll"];
                if (galleryScrollDict.ContainsKey("behaviors"))
                {
                    // A "behaviors" entry is what enables the scroll; every other setting in this
                    // branch depends on it.
                    enabled = true;
                    ZionBehaviors behaviors = new ZionBehaviors((Dictionary<string, object>)galleryScrollDict["behaviors"]);
                    galleryScroll.AttachBehaviors(behaviors);

                    if (galleryScrollDict.ContainsKey("target-grid"))
                    {
                        // The target grid is resolved by object name through the lobby manager;
                        // ProcessWorld calls this only after all world children have been spawned.
                        galleryScroll.targetGrid = ZionSingleton<ZionLobbyManager>.Instance.GetWidgetObject((string) galleryScrollDict["target-grid"]);
                    }

                    // Five indicators is the fallback; an arc-laid-out target grid replaces it
                    // with its child count. Example: a grid with 3 arc children and
                    // "active-indicator": 1 gives SetIndicators(3, 1).
                    int numIndicators = 5;
                    int activeIndicator = 0;
                    if (galleryScroll.targetGrid != null && galleryScroll.targetGrid.GetComponent<ArcLayout>() != null)
                    {
                        ArcLayout arcLayout = galleryScroll.targetGrid.GetComponent<ArcLayout>();
                        numIndicators = arcLayout.children.Count;
                    }

                    if (galleryScrollDict.ContainsKey("active-indicator"))
                    {
                        // Conversion uses the invariant culture, so numeric strings parse the same
                        // way under any locale.
                        activeIndicator = Convert.ToInt32(galleryScrollDict["active-indicator"], CultureInfo.InvariantCulture);
                    }

                    galleryScroll.SetIndicators(numIndicators, activeIndicator);

                    // The "style" block drives the VR state, and "mono-style" below drives the
                    // mono state with the same keys. When either block is missing, its state is
                    // reset instead.
                    if (galleryScrollDict.ContainsKey("style"))
                    {
                        Dictionary<string, object> styleDict = (Dictionary<string, object>) galleryScrollDict["style"];
                        JSONTransform transform = new JSONTransform();
                        // The home button defaults to hidden: "hide-home-button": false shows it,
                        // while true or an absent key keeps it hidden.
                        bool showHomeButton = false;

                        if (styleDict.ContainsKey("transform"))
                        {
                            transform = JSONTransform.SetupTransform((Dictionary<string, object>)styleDict["transform"]);
                        }

                        if (styleDict.ContainsKey("hide-home-button"))
                        {
                            showHomeButton = ! (bool) styleDict["hide-home-button"];
                        }

                        galleryScroll.SetupVRState(transform, showHomeButton);
                    }
                    else
                    {
                        galleryScroll.ResetVRState();
                    }

                    if (galleryScrollDict.ContainsKey("mono-style"))
                    {
                        Dictionary<string, object> styleDict = (Dictionary<string, object>)galleryScrollDict["mono-style"];
                        JSONTransform transform = new JSONTransform();
                        bool showHomeButton = false;

                        if (styleDict.ContainsKey("transform"))
                        {
                            transform = JSONTransform.SetupTransform((Dictionary<string, object>)styleDict["transform"]);
                        }

                        if (styleDict.ContainsKey("hide-home-button"))
                        {
                            showHomeButton = !(bool)styleDict["hide-home-button"];
                        }

                        galleryScroll.SetupMonoState(transform, showHomeButton);
                    }
                    else
                    {
                        galleryScroll.ResetMonoState();
                    }

                    if (galleryScrollDict.ContainsKey("recenter-buttons"))
                    {
                        Dictionary<string, object> recenterDict = (Dictionary<string, object>)galleryScrollDict["recenter-buttons"];
                        // Recenter buttons are placed on the target grid's arc children, so this
                        // branch relies on the target grid resolved above.
                        ArcLayout arcLayout = galleryScroll.targetGrid.GetComponent<ArcLayout>();
                        // The offset comes only from style.transform.position, parsed from a
                        // string by StringToVector3, and stays zero otherwise.
                        Vector3 offset = Vector3.zero;

                        if (recenterDict.ContainsKey("style"))
                        {
                            Dictionary<string, object> styleDict = (Dictionary<string, object>)recenterDict["style"];
                            if (styleDict.ContainsKey("transform"))
                            {
                                Dictionary<string, object> transformDict = (Dictionary<string, object>) styleDict["transform"];
                                if (transformDict.ContainsKey("position"))
                                {
                                    offset = ZionExtension.StringToVector3((string) transformDict["position"]);
                                }
                            }
                        }

                        // Index i counts every arc child, including ones without a ZionContainer,
                        // so button indices match the indicator count set from the same children.
                        for (int i = 0; i < arcLayout.children.Count; ++i)
                        {
                            Transform container = arcLayout.children[i];
                            if (container.GetComponent<ZionContainer>() != null)
                            {
                                container.GetComponent<ZionContainer>().SetupRecenterButton(galleryScroll, i, offset);
                                // The container at the active indicator index has its recenter
                                // button deactivated; with active-indicator 0, for example, the
                                // first container shows none.
                                if (i == activeIndicator)
                                {
                                    container.GetComponent<ZionContainer>().ActivateRecenterButton(false);
                                }
                            }
                        }
                    }
                    
                    // With an active gallery scroll the rotation clamp is set to 0 degrees; the
                    // other branches reset it to the device default.
                    ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().SetClampRotationDegrees(0.0f);
                }
                else
                {
                    result = false;
                    enabled = false;
                    ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().ResetClampRotationDegrees();
                }
            }
            else
            {
                enabled = false;
                ZionSingleton<ZionDeviceManager>.Instance.GetCurrentDevice().ResetClampRotationDegrees();
            }

            // Only the branch with "behaviors" leaves enabled true, so the scroll is visible only
            // then.
            galleryScroll.gameObject.SetActive(enabled);

            return result;
        }

        /// <summary>
        /// Builds one top-level world object. It spawns the object's layout, applies its "#name"
        /// style (layout, transform, collider, focus) and registers its WidgetGroup with the root.
        /// It then spawns either the object itself as a single widget or each of its named children
        /// inside the layout. parseWorldObjectResult is set to false if the name is missing from
        /// structure or no layout spawns, and to true after the sub-layouts are set up.
        /// </summary>
        IEnumerator ParseWorldObject(string objName)
        {
            if (structure.ContainsKey(objName) == false)
            {
                parseWorldObjectResult = false;
                yield break;
            }

            Dictionary<string, object> objStruct = GetStructure(objName);
            // objStyle is null when no "#name" style exists, and every style read below checks for
            // that.
            Dictionary<string, object> objStyle = GetStyle(objName);
            string objType = GetStructureType(objStruct, objName);
            // layoutDict is null when there is no style or no "layout" entry, and SpawnLayout
            // treats that as a single layout.
            Dictionary<string, object> layoutDict = GetStyleAttributeDict(objStyle, "layout");

            GameObject layout = SpawnLayout(layoutDict, objName);
            if (layout == null)
            {
                parseWorldObjectResult = false;
                yield break;
            }

            yield return null;
            yield return null;

            IWidgetLayout layoutInterface = layout.GetComponent<IWidgetLayout>();
            WidgetGroup widgetGroup = layout.GetComponent<WidgetGroup>();
            // Setup receives the style's layout dictionary, possibly null, wrapped in an object
            // array.
            layoutInterface.Setup(new object[] {layoutDict});

            if (objStyle != null && objStyle.ContainsKey("transform"))
            {
                ConfigurableTransform transform = layout.GetComponent<ConfigurableTransform>();
                if (transform != null)
                {
                    Dictionary<string, object> transformParams = (Dictionary<string, object>)objStyle["transform"];
                    // Markup 2 transforms go through JSONSetupV2, whereas the V1 path in
                    // WidgetRoot uses JSONSetup.
                    transform.JSONSetupV2(transformParams);
                }
            }

            if (objStyle != null && objStyle.ContainsKey("collider"))
            {
                BoxCollider boxCollider = layout.GetComponent<BoxCollider>();
                if (boxCollider != null)
                {
                    Dictionary<string, object> colliderSize = (Dictionary<string, object>) objStyle["collider"];
                    if (colliderSize.ContainsKey("scale"))
                    {
                        // The collider size is a single string parsed by StringToVector3, not
                        // separate x, y and z numbers as in V1.
                        string scale = (string) colliderSize["scale"];
                        BoxCollider layoutCollider = layout.GetComponent<BoxCollider>();
                        layoutCollider.size = ZionExtension.StringToVector3(scale);
                    }
                }
            }

            if (objStyle != null && objStyle.ContainsKey("focus") && widgetGroup != null)
            {
                Dictionary<string, object> focusParams = (Dictionary<string, object>)objStyle["focus"];
                // Init runs before the inactive values are assigned, so keys left out keep
                // whatever Init sets.
                widgetGroup.Init();

                if (focusParams.ContainsKey("inactive-position-offset"))
                {
                    string offset = (string) focusParams["inactive-position-offset"];
                    widgetGroup.inactivePositionOffset = ZionExtension.StringToVector3(offset);
                }

                if (focusParams.ContainsKey("inactive-scale"))
                {
                    widgetGroup.inactiveScale = Convert.ToSingle(focusParams["inactive-scale"], CultureInfo.InvariantCulture);
                }
            }

            // Any layout with a WidgetGroup is registered with the root and pointed back to it,
            // whether or not a "focus" style was given.
            WidgetGroup group = layout.GetComponent<WidgetGroup>();
            if (group != null)
            {
                widgetRoot.widgetGroups.Add(group);
                group.parent = widgetRoot;
            }

            yield return null;
            // Without "children", the object is itself the widget, spawned with its own structure,
            // type and style. With children, each child name is resolved through GetStructure and
            // GetStyle and spawned, in order, into the same layout.
            if (objStruct.ContainsKey("children") == false)
            {
                CoroutineWithData processWidgetCoroutine = new CoroutineWithData(widgetRoot, ProcessWidget(layout.transform, objStruct, objName, objType, objStyle));
                // ProcessWidget ends by yielding the spawned GameObject, and that object is read
                // back through result once the coroutine finishes.
                yield return processWidgetCoroutine.coroutine;
                GameObject newWidget = (GameObject) processWidgetCoroutine.result;
                LinkWidgetToGroup(newWidget, widgetGroup);
                yield return null;   
            }
            else
            {
                List<object> children = (List<object>) objStruct["children"];
                foreach (object child in children)
                {
                    string childName = (string) child;
                    Dictionary<string, object> childObjStruct = GetStructure(childName);
                    Dictionary<string, object> childStyle = GetStyle(childName);
                    string childType = GetStructureType(childObjStruct, childName);
                    yield return null;
                    CoroutineWithData processWidgetCoroutine = new CoroutineWithData(widgetRoot, ProcessWidget(layout.transform, childObjStruct, childName, childType, childStyle));
                    yield return processWidgetCoroutine.coroutine;
                    GameObject newWidget = (GameObject) processWidgetCoroutine.result;
                    LinkWidgetToGroup(newWidget, widgetGroup);
                    yield return null;
                }   
            }
            // UpdateLayout runs once, after all widgets are parented. Then every sub-layout under
            // the layout, active or not, gets the same layout dictionary.
            layoutInterface.UpdateLayout();

            IWidgetSubLayout[] elements = layout.GetComponentsInChildren<IWidgetSubLayout>(true);
            foreach (IWidgetSubLayout e in elements)
            {
                e.Setup(new object[] { layoutDict });
            }

            parseWorldObjectResult = true;
        }

        /// <summary>
        /// Links a spawned widget and its layout's group in both directions: the group lists the
        /// item as a listener, and the item is told its group. Nothing happens when either side
        /// lacks the component.
        /// </summary>
        void LinkWidgetToGroup(GameObject newWidget, WidgetGroup group)
        {
            IWidgetGroupItem groupItem = newWidget.GetComponent<IWidgetGroupItem>();
            if (group != null && (groupItem != null))
            {
                group.widgetItemListeners.Add(groupItem);
                groupItem.SetWidgetGroup(group);
            }
        }

        /// <summary>
        /// Returns the structure entry for a name, adding "id" set to that name when it is absent;
        /// the stored entry is changed in place, so later readers see the added id. The name must
        /// be a key of structure, because the dictionary indexer throws KeyNotFoundException
        /// otherwise.
        /// </summary>
        Dictionary<string, object> GetStructure(string objName)
        {
            Dictionary<string, object> objStruct = (Dictionary<string, object>)structure[objName];
            if (objStruct.ContainsKey("id") == false)
            {
                objStruct.Add("id", objName);
            }
            return objStruct;
        }

        /// <summary>
        /// Looks up the style by "#" plus the name; for example, "Gallery" reads style["#Gallery"].
        /// It returns null when there is no such entry.
        /// </summary>
        Dictionary<string, object> GetStyle(string name)
        {
            string id = "#" + name;
            Dictionary<string, object> result = null;

            if (style.ContainsKey(id))
            {
                result = (Dictionary<string, object>)style[id];
            }

            return result;
        }

        /// <summary>
        /// Returns the nested dictionary under key, or null when the style is null or lacks the
        /// key.
        /// </summary>
        Dictionary<string, object> GetStyleAttributeDict(Dictionary<string, object> objStyle, string key)
        {
            Dictionary<string, object> dict = null;

            if (objStyle != null && objStyle.ContainsKey(key))
            {
                dict = (Dictionary<string, object>) objStyle[key];
            }
            return dict;
        }

        /// <summary>
        /// Falls back to "grid" and logs when "type" is missing; ProcessWidget maps "grid" to
        /// ZionScrollGrid.
        /// </summary>
        public string GetStructureType(Dictionary<string, object> objStruct, string objName)
        {
            if (objStruct.ContainsKey("type"))
            {
                return (string) objStruct["type"];
            }

            Logger.DebugLog("JML object doesn't have a type! " + objName);
            return "grid"; // "assume grid layout"
        }

        /// <summary>
        /// Only "type": "arc" spawns an arc layout, which is registered under key in the root's
        /// worldChildren. Anything else, including a null dictionary, spawns a single layout with a
        /// null name, which is not registered by name. Each spawned layout is added to the root's
        /// layouts list so ClearWidgets can release it.
        /// </summary>
        GameObject SpawnLayout(Dictionary<string, object> layoutDict, string key)
        {
            GameObject layout = null;
            if (layoutDict != null && layoutDict.ContainsKey("type"))
            {
                string layoutType = (string) layoutDict["type"];
                if (layoutType == "arc")
                {
                    layout = widgetRoot.SpawnLayout("ArcLayoutWidgetGroup", key, Vector3.zero, Quaternion.identity, Vector3.one);
                    widgetRoot.layouts.Add(layout);
                }
            }

            // Default to single layout
            if (layout == null)
            {
                layout = widgetRoot.SpawnLayout("SingleLayoutWidgetGroup", null, Vector3.zero, Quaternion.identity, Vector3.one);
                widgetRoot.layouts.Add(layout);
            }

            return layout;
        }

        /// <summary>
        /// Maps a markup type to a pooled prefab id, with unknown types falling back to
        /// ZionScrollGrid, and spawns it under parent through the root. It records the object in
        /// childWidgets and points every Canvas beneath it, inactive ones included, at the gaze
        /// event camera. It yields the GameObject as its last value for CoroutineWithData callers.
        /// </summary>
        public IEnumerator ProcessWidget(Transform parent, Dictionary<string, object> data, string name, string typeId, Dictionary<string, object> styleDict)
        {
            string widgetTypeId = "ZionScrollGrid";

            if (typeId == "scroll-grid" || typeId == "grid")
            {
                widgetTypeId = "ZionScrollGrid";
            }
            else if (typeId == "container-grid")
            {
                widgetTypeId = "ZionContainerGrid";
            }
            else if (typeId == "mosaic")
            {
                widgetTypeId = "ZionContainerMosaic";
            }
            else if (typeId == "nav-bar")
            {
                widgetTypeId = "NavBar";
            }

            yield return null;
            CoroutineWithData spawnCoroutine = new CoroutineWithData(widgetRoot, widgetRoot.Spawn(widgetTypeId, name, styleDict, parent, Vector3.zero, Quaternion.identity, Vector3.one, new object[] { data }));
            yield return spawnCoroutine.coroutine;
            GameObject go = (GameObject)spawnCoroutine.result;
            widgetRoot.childWidgets.Add(go);
            foreach (Canvas c in go.GetComponentsInChildren<Canvas>(true))
            {
                c.worldCamera = ZionSingleton<ZionGaze>.Instance.GetEventCamera();
                // One frame passes per canvas, which spreads the camera assignment over frames.
                yield return null;
            }

            yield return go;
        }
    }
}
