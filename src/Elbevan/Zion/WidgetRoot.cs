/*
 * Holds one displayed view of lobby content and tracks what it has spawned, so a later setup can
 * release everything back to the object pool. SetupLayout records the layout name and markup
 * version, then picks either the V1 parser (markup below 1.2) or WidgetLayoutJML2. Both paths call
 * ClearWidgets first. All spawning goes through SpawnLayout and Spawn, which acquire pooled
 * objects, register them by name in worldChildren and parent them. ClearWidgets undoes this in
 * three passes: sub-layouts, then widgets, then layouts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Elbevan.Zion
{
    /// <summary>
    /// Defines a root widget that serves as a wrapper for managing a "view" of Zion content. 
    /// </summary>
    /// <remarks>May contain layouts and widget items within them.</remarks>
    public class WidgetRoot : MonoBehaviour
    {
        /// <summary>
        /// Both values are passed to every widget element set up by Spawn, and WidgetLayoutJML2
        /// copies them onto the gallery scroll.
        /// </summary>
        public MarkupVersion markupVersion;
        public string layoutName;

        /// <summary>
        /// These three lists track what was spawned for the current view; ClearWidgets walks and
        /// empties them.
        /// </summary>
        public List<WidgetGroup> widgetGroups = new List<WidgetGroup>();
        public List<GameObject> childWidgets = new List<GameObject>();
        public List<GameObject> layouts = new List<GameObject>();

        /// <summary>
        /// Maps object names to spawned GameObjects for GetWidgetObject. The first object spawned
        /// under a name is kept, and later ones with the same name are not recorded. The map is
        /// replaced with an empty one at each SetupLayout, not in ClearWidgets.
        /// </summary>
        Dictionary<string, object> worldChildren = new Dictionary<string, object>();

        public IEnumerator SetupLayout(string layout_name, MarkupVersion markup_version, Dictionary<string, object> table)
        {
            layoutName = layout_name;
            markupVersion = markup_version;
            worldChildren = new Dictionary<string, object>();
            // Example: a version below v1d2 takes SetupLayoutV1, while v1d2 or later takes
            // SetupLayoutV2.
            bool isMarkupVersionLessThan1d2 = markupVersion.IsLessThan(MarkupVersion.v1d2);

            if (isMarkupVersionLessThan1d2)
            {
                yield return SetupLayoutV1(table);    
            }
            else
            {
                yield return SetupLayoutV2(table);
            }
        }

        /// <summary>
        /// After clearing and one frame, ProcessDataV1 starts one independent coroutine per layout
        /// and returns, and this method does not wait for those coroutines. The try covers
        /// ProcessDataV1's own reads, such as a missing "layouts" key or an item that is not a
        /// dictionary.
        /// </summary>
        private IEnumerator SetupLayoutV1(Dictionary<string, object> table)
        {
            yield return ClearWidgets();
            ZionSingleton<ZionLobbyManager>.Instance.UnloadUnusedAssets();

            yield return null;
            try
            {
                ProcessDataV1(table);
            }

            catch (System.Exception e)
            {
                Logger.DebugLog("Error parsing JSON. Exception thrown: " + e);
                ZionSingleton<ZionStatusManager>.Instance.ShowLobbyParseError();
            }
        }

        /// <summary>
        /// Unlike V1, this waits for ProcessWorld to finish, so the whole world is built before
        /// SetupLayout completes.
        /// </summary>
        private IEnumerator SetupLayoutV2(Dictionary<string, object> table)
        {
            yield return ClearWidgets();
            ZionSingleton<ZionLobbyManager>.Instance.UnloadUnusedAssets();

            yield return null;
            yield return null;

            WidgetLayoutJML2 jml2Layout = new WidgetLayoutJML2(this);
            yield return jml2Layout.ProcessWorld(table);
        }

        /// <summary>
        /// Returns null for unknown names and otherwise the first object registered under that
        /// name.
        /// </summary>
        public GameObject GetWidgetObject(string name)
        {
            if ((worldChildren == null) || (!worldChildren.ContainsKey(name)))
            {
                return null;
            }
            return (GameObject)worldChildren[name];
        }

        /// <summary>
        /// Each element of "layouts" must be a dictionary, because the foreach cast throws
        /// otherwise.
        /// </summary>
        void ProcessDataV1(Dictionary<string, object> table)
        {
            List<object> layouts = (List<object>)table["layouts"];
            foreach (Dictionary<string, object> item in layouts)
            {
                StartCoroutine(ProcessLayoutV1(item));
            }
        }

        /// <summary>
        /// Builds one V1 layout from its table; only the "arc" and "single" types spawn anything.
        /// Explicit position, rotation and scale each take x, y and z numbers. Widgets listed in
        /// "widgets" are spawned one at a time and linked to the layout's group.
        /// </summary>
        IEnumerator ProcessLayoutV1(Dictionary<string, object> table)
        {
            GameObject layout = null;
            IWidgetLayout layoutInterface = null;
            WidgetGroup widgetGroup = null;

            if (table.ContainsKey("type"))
            {
                if ((string)table["type"] == "arc")
                {
                    // Here name is this component's object name rather than a layout id, so every
                    // V1 layout is offered the same key and only the first reaches worldChildren.
                    layout = SpawnLayout("ArcLayoutWidgetGroup", name, Vector3.zero, Quaternion.identity, Vector3.one);
                    layouts.Add(layout);
                }

                else if ((string)table["type"] == "single")
                {
                    layout = SpawnLayout("SingleLayoutWidgetGroup", name, Vector3.zero, Quaternion.identity, Vector3.one);
                    layouts.Add(layout);
                }
            }

            // No valid layout key found.
            if (layout == null)
            {
                yield break;
            }

            layoutInterface = layout.GetComponent<IWidgetLayout>();
            widgetGroup = layout.GetComponent<WidgetGroup>();

            if (table.ContainsKey("position"))
            {
                Dictionary<string, object> positionParams = (Dictionary<string, object>)table["position"];
                layout.transform.localPosition = new Vector3(
                    Convert.ToSingle(positionParams["x"], CultureInfo.InvariantCulture),
                    Convert.ToSingle(positionParams["y"], CultureInfo.InvariantCulture),
                    Convert.ToSingle(positionParams["z"], CultureInfo.InvariantCulture));
            }

            if (table.ContainsKey("rotation"))
            {
                Dictionary<string, object> rotationParams = (Dictionary<string, object>)table["rotation"];

                layout.transform.localRotation = Quaternion.identity; // Must always reset the rotation or local eulerAngles won't apply consistently.
                layout.transform.localEulerAngles = new Vector3(
                    Convert.ToSingle(rotationParams["x"], CultureInfo.InvariantCulture),
                    Convert.ToSingle(rotationParams["y"], CultureInfo.InvariantCulture),
                    Convert.ToSingle(rotationParams["z"], CultureInfo.InvariantCulture));
            }

            if (table.ContainsKey("scale"))
            {
                Dictionary<string, object> scaleParams = (Dictionary<string, object>)table["scale"];
                layout.transform.localScale = new Vector3(
                    Convert.ToSingle(scaleParams["x"], CultureInfo.InvariantCulture),
                    Convert.ToSingle(scaleParams["y"], CultureInfo.InvariantCulture),
                    Convert.ToSingle(scaleParams["z"], CultureInfo.InvariantCulture));
            }

            if (table.ContainsKey("transform"))
            {
                ConfigurableTransform configurableTransform = layout.GetComponent<ConfigurableTransform>();
                if (configurableTransform != null)
                {
                    Dictionary<string, object> transformParams = (Dictionary<string, object>)table["transform"];
                    configurableTransform.JSONSetup(transformParams);
                }
            }

            if (table.ContainsKey("collider"))
            {
                BoxCollider boxCollider = layout.GetComponent<BoxCollider>();
                if (boxCollider != null)
                {
                    Dictionary<string, object> colliderSize = (Dictionary<string, object>)table["collider"];
                    BoxCollider layoutCollider = layout.GetComponent<BoxCollider>();
                    layoutCollider.size = new Vector3(
                        Convert.ToSingle(colliderSize["x"], CultureInfo.InvariantCulture),
                        Convert.ToSingle(colliderSize["y"], CultureInfo.InvariantCulture),
                        Convert.ToSingle(colliderSize["z"], CultureInfo.InvariantCulture));
                }
            }

            // A special case for the "focus" key, which defines an object's "in focus" state.
            if (table.ContainsKey("focus") && widgetGroup != null)
            {
                Dictionary<string, object> focusParams = (Dictionary<string, object>)table["focus"];
                // V1 focus values use nested x, y and z numbers and unhyphenated keys, unlike V2's
                // "inactive-position-offset" string.
                widgetGroup.Init();

                if (focusParams.ContainsKey("inactivepositionoffset"))
                {
                    Dictionary<string, object> positionParams = (Dictionary<string, object>)focusParams["inactivepositionoffset"];
                    widgetGroup.inactivePositionOffset = new Vector3(
                    Convert.ToSingle(positionParams["x"], CultureInfo.InvariantCulture),
                    Convert.ToSingle(positionParams["y"], CultureInfo.InvariantCulture),
                    Convert.ToSingle(positionParams["z"], CultureInfo.InvariantCulture));
                }
                if (focusParams.ContainsKey("inactivescale"))
                {
                    widgetGroup.inactiveScale =
                        Convert.ToSingle(focusParams["inactivescale"], CultureInfo.InvariantCulture);
                }
            }

            if (table.ContainsKey("id"))
            {
                string layoutId = (string)table["id"];
                // The ids "Content" and "Header" apply fixed position, collider, focus and, for
                // Content, arc settings (steps 3, radius 16, spread 12). Because this runs after
                // the generic keys, markup values for the same properties are overwritten.
                if (layoutId == "Content")
                {
                    layout.transform.localPosition = new Vector3(0.0f, -1f, 16f);
                    var collider = layout.GetComponent<BoxCollider>();
                    collider.size = new Vector3(50f, 11f, 0.1f);

                    widgetGroup.Init();
                    widgetGroup.inactivePositionOffset = new Vector3(0.0f, 0.0f, 3.0f);
                    widgetGroup.inactiveScale = 1f;

                    ArcLayout arcLayout = layout.GetComponent<ArcLayout>();
                    arcLayout.steps = 3;
                    arcLayout.radius = 16f;
                    arcLayout.spread = 12f;
                }

                else if(layoutId == "Header")
                {
                    layout.transform.localPosition = new Vector3(0f, -5f, 11f);
                    layout.transform.localEulerAngles = new Vector3(25.0f, 0f, 0f);
                    var collider = layout.GetComponent<BoxCollider>();
                    collider.size = new Vector3(15f, 2f, 0.1f);

                    widgetGroup.Init();
                    widgetGroup.inactivePositionOffset = new Vector3(0.0f, -2.0f, 2.0f);
                    widgetGroup.inactiveScale = 1f;
                }
            }

            // Setup receives the whole layout table, unlike V2, which passes only the style's
            // layout dictionary.
            layoutInterface.Setup(new object[] { table });

            if (table.ContainsKey("widgets"))
            {
                List<object> widgetData = (List<object>)table["widgets"];

                WidgetGroup group = layout.GetComponent<WidgetGroup>();
                if (group != null)
                {
                    widgetGroups.Add(group);
                    group.parent = this;
                }

                // Widgets are spawned in list order, each finishing before the next starts. A null
                // result is skipped, so it is not linked to the group.
                for (int i = 0; i < widgetData.Count; i++)
                {
                    CoroutineWithData processWidgetCoroutine = new CoroutineWithData(this, ProcessWidget(layout.transform, (Dictionary<string, object>)widgetData[i]));
                    yield return processWidgetCoroutine.coroutine;
                    GameObject newWidget = (GameObject) processWidgetCoroutine.result;
                    if (newWidget == null)
                    {
                        continue;
                    }
                    IWidgetGroupItem groupItem = newWidget.GetComponent<IWidgetGroupItem>();
                    if (group != null && (groupItem != null))
                    {
                        group.widgetItemListeners.Add(groupItem);
                        groupItem.SetWidgetGroup(group);
                    }
                }

                // UpdateLayout runs only when "widgets" is present, while the sub-layouts below
                // are always set up.
                layoutInterface.UpdateLayout();
            }

            IWidgetSubLayout[] elements = layout.GetComponentsInChildren<IWidgetSubLayout>(true);
            foreach (IWidgetSubLayout e in elements)
            {
                e.Setup(new object[] { table });
            }
        }

        /// <summary>
        /// Spawns one V1 widget: its "type" is used directly as the pool id and its "name"
        /// registers it, so both keys are required. No style is passed. The method yields the
        /// object, or null.
        /// </summary>
        IEnumerator ProcessWidget(Transform parent, Dictionary<string, object> data)
        {
            string typeId = (string)data["type"];

            string name = (string)data["name"];

            // No style dictionary here because these widgets use types
            Dictionary<string, object> nullStyleDict = null;

            CoroutineWithData spawnCoroutine = new CoroutineWithData(this, Spawn(typeId, name, nullStyleDict, parent, Vector3.zero, Quaternion.identity, Vector3.one, new object[] { data }));
            yield return spawnCoroutine.coroutine;
            GameObject go = (GameObject)spawnCoroutine.result;

            // The pool has nothing for an unknown type id; null is handed back and nothing kept.
            if (go != null)
            {
                childWidgets.Add(go);

                foreach (Canvas c in go.GetComponentsInChildren<Canvas>(true))
                {
                    c.worldCamera = ZionSingleton<ZionGaze>.Instance.GetEventCamera();
                }
            }

            yield return go;
        }

        //This function is for directly setting up a layout.
        public GameObject SpawnLayout(string id, string name, Vector3 position, Quaternion rotation, Vector3 scale)
        {
            // Unlike Spawn, this does not wait a frame or set up widget elements. Layouts are
            // parented under the lobby's gallery object rather than under a caller-given parent,
            // and null is returned when the pool gives nothing.
            GameObject go = ZionSingleton<ZionObjectPool>.Instance.Acquire(id);
            if (go != null)
            {
                // A null name skips registration, and a name already present keeps its earlier
                // object.
                if (name != null && !worldChildren.ContainsKey(name))
                {
                    worldChildren.Add(name, go);
                }
                Transform trans = go.transform;

                trans.parent = ZionSingleton<ZionLobbyManager>.Instance.galleryObject.transform;
                trans.localPosition = position;
                trans.localRotation = rotation;
                trans.localScale = scale;

                return go;
            }

            return null;
        }

        /// <summary>
        /// Acquires a pooled object for id, waits a frame, registers the object by name, then
        /// parents and places it. It then runs the setup of each IWidgetElement beneath it,
        /// inactive ones included, as nested coroutines one after another. The final yielded value
        /// is the object, or null if the pool gave none, and CoroutineWithData callers read it as
        /// the result. The data parameter is the params array, so a caller passing new object[] {
        /// dict } gives elements an array whose first item is that dictionary.
        /// </summary>
        public IEnumerator Spawn(string id, string name, Dictionary<string, object> styleDict, Transform parent, Vector3 position, Quaternion rotation, Vector3 scale, params object[] data)
        {
            GameObject go = ZionSingleton<ZionObjectPool>.Instance.Acquire(id);

            yield return null;//needed to allow objects to run their awake functions, otherwise the references are null
            if (go != null)
            {
                if (name != null && !worldChildren.ContainsKey(name))
                {
                    worldChildren.Add(name, go);
                }

                Transform trans = go.transform;

                trans.parent = parent;
                trans.localPosition = position;
                trans.localRotation = rotation;
                trans.localScale = scale;

                IWidgetElement[] elements = go.GetComponentsInChildren<IWidgetElement>(true);
                foreach (IWidgetElement e in elements)
                {
                    yield return e.SetupWidgetElement(layoutName, markupVersion, styleDict, data);
                }
            }

            yield return go;
        }

        /// <summary>
        /// Returns everything to the pool in three passes. Sub-layouts are cleared first, with a
        /// frame after each. Then every child widget is moved under the pool, has its elements and
        /// container cleared and is released, with a frame after each. Finally, layouts are cleared
        /// and released without waits. Each list is emptied after its pass, so the next setup
        /// starts from nothing.
        /// </summary>
        public IEnumerator ClearWidgets()
        {
            IWidgetSubLayout[] subLayouts = GetComponentsInChildren<IWidgetSubLayout>(true);
            foreach (IWidgetSubLayout e in subLayouts)
            {
                e.ClearLayout();
                yield return null;
            }

            foreach (GameObject go in childWidgets)
            {
                // Reparenting under the pool's transform before release takes the widget out of
                // the layout hierarchy.
                go.transform.SetParent(ZionSingleton<ZionObjectPool>.Instance.transform);

                IWidgetElement[] elements = go.GetComponentsInChildren<IWidgetElement>(true);
                foreach (IWidgetElement e in elements)
                {
                    e.ClearWidget();
                }

                if (go.GetComponent<ZionContainer>() != null)
                {
                    go.GetComponent<ZionContainer>().ClearContainer();
                }

                ZionSingleton<ZionObjectPool>.Instance.Release(go);
                yield return null;
            }

            childWidgets.Clear();
            widgetGroups.Clear();

            foreach (GameObject go in layouts)
            {
                IWidgetLayout layout = go.GetComponent<IWidgetLayout>();
                // Every tracked layout must carry an IWidgetLayout component, while a WidgetGroup
                // is optional.
                layout.Clear();

                if (go.GetComponent<WidgetGroup>() != null)
                {
                    go.GetComponent<WidgetGroup>().Clear();
                }

                ZionSingleton<ZionObjectPool>.Instance.Release(go);
            }

            layouts.Clear();
        }
    }
}
