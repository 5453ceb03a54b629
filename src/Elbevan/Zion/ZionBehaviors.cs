/*
 * Parses a dictionary of event names mapped to lists of call strings into handler records, then
 * dispatches each incoming ZionEvent to the handlers listed under its type. Dispatch goes through
 * a static table from function name to delegate, built by the first constructor call and shared by
 * every instance. Each handler checks that the event source implements the interface it needs and
 * that a parameter was given, then acts on the source or on a widget found by name through
 * ZionLobbyManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Elbevan.Zion
{
    /// <summary>
    /// One parsed entry: the function name before the parenthesis and its parameter, null when none
    /// was given.
    /// </summary>
    public class ZionEventHandler
    {
        public string func;
        public string param;
    }

	public class ZionBehaviors
	{

		private Dictionary<string, object> behaviors;

        /// <summary>
        /// Each value must be a List&lt;object&gt; of strings, otherwise the casts throw. Entries
        /// look like "elbevan:RotateArc('arc1')".
        /// </summary>
        public ZionBehaviors(Dictionary<string, object> dict)
		{
			behaviors = new Dictionary<string, object>();

			foreach (KeyValuePair<string, object> kvp in dict) 
			{
                // Keys are lowercased; if two keys differ only by case, the first one reached is
                // kept and later ones are dropped by the check below.
                string newKey = kvp.Key.ToLower();

                List<object> eventHandlerArray = new List<object>();

                List<object> valueStringArray = (List<object>)kvp.Value;
                foreach (string valueString in valueStringArray)
                {
                    char[] delims = {'('};

                    string[] subStrings = valueString.Split(delims);

                    // Entries with no '(' or with more than one are skipped without error.
                    if (subStrings.Length == 2)
                    {

                        string funcString = subStrings[0];
                        string paramString = null;
                        string paramSubString = subStrings[1];

                        int paramStart = 0;
                        int paramEnd = 0;

                        // Strips the closing parenthesis and optional quotes; Substring's second
                        // argument is a length. "'arc1')" has length 7, so paramEnd is 6, the
                        // leading quote sets paramStart to 1, the quote at index 5 lowers paramEnd
                        // to 4, and Substring(1, 4) gives "arc1". Unquoted "abc)" gives
                        // Substring(0, 3), "abc"; "()" leaves ")" of length 1 and param stays
                        // null.
                        if (paramSubString.Length > 1)
                        {
                            paramEnd = paramSubString.Length-1;

                            if (paramSubString[0] == '\'')
                            {
                                paramStart = 1;
                            }

                            if (paramSubString[paramEnd-1] == '\'')
                            {
                                paramEnd = paramEnd-2;
                            }

                            if (paramEnd > paramStart)
                            {
                                paramString = paramSubString.Substring(paramStart, paramEnd );
                            }
                        }

                        ZionEventHandler action = new ZionEventHandler();
                        action.func = funcString;
                        action.param = paramString;

                        eventHandlerArray.Add(action);

                    }
                }
                if (!behaviors.ContainsKey(newKey))
                {
                    behaviors.Add(newKey, eventHandlerArray);
                }
            }
            

            // The table is static, so it is filled once, on the first construction, and reused by
            // later instances.
            if (elbevanEventHandlers == null)
            {
                InitElbevanEventHandlers();
            }
		}

        private delegate void EventHandler(ZionEvent e, string param);
        private static Dictionary<string, EventHandler> elbevanEventHandlers = null;

        public void HandleEvent(ZionEvent e)
        {
            if (behaviors == null)
            {
                return;
            }

            // e.type is matched as given while stored keys were lowercased, so only lowercase
            // event types find handlers.
            if (behaviors.ContainsKey(e.type))
            {
          
                List<object> eventHandlerArray = (List<object>)behaviors[e.type];

                // Handlers run in the order their strings appeared; entries naming a function
                // absent from the table are ignored.
                foreach (ZionEventHandler action in eventHandlerArray)
                {

                    if (elbevanEventHandlers.ContainsKey(action.func))
                    {
                        EventHandler eventHandler = elbevanEventHandlers[action.func];
                        eventHandler(e, action.param);
                    }
                }
            }
        }

        /// <summary>
        /// Registers the five supported function names; Add throws on a repeated name, which the
        /// null check in the constructor keeps from happening.
        /// </summary>
        private void InitElbevanEventHandlers()
        {

            elbevanEventHandlers = new Dictionary<string, EventHandler>();

            elbevanEventHandlers.Add("elbevan:RotateArc", new EventHandler(ElbevanRotateArc));
            elbevanEventHandlers.Add("elbevan:ShowModal", new EventHandler(ElbevanShowModal));
            elbevanEventHandlers.Add("elbevan:OpenUrl", new EventHandler(ElbevanOpenUrl));
            elbevanEventHandlers.Add("elbevan:FocusContainer", new EventHandler(ElbevanFocusContainer));            
            elbevanEventHandlers.Add("elbevan:FocusSingleContainer", new EventHandler(ElbevanFocusSingleContainer));
        }


        /// <summary>
        /// Uses the source's integer value as the rotation offset index of the ArcLayout on the
        /// widget named by param; a missing widget or component leaves everything unchanged.
        /// </summary>
        private void ElbevanRotateArc(ZionEvent e, string param)
        {   
            if (e.source is ZionIntValueChangeEventInterface && param != null)
            {
                ZionIntValueChangeEventInterface source = e.source as ZionIntValueChangeEventInterface;
                int index = source.IntValueChangeEventGetValue();

                GameObject target = ZionSingleton<ZionLobbyManager>.Instance.GetWidgetObject(param);
                if (target != null)
                {
                    ArcLayout arcObj = target.GetComponent<ArcLayout>();
                    if (arcObj != null)
                    {
                        arcObj.SetRotationOffsetIndex(index);
                    }
                }
            }
        }

        /// <summary>
        /// Passes param to the source's ShowModalEventPresentDialog; other sources or a null param
        /// do nothing.
        /// </summary>
        private void ElbevanShowModal(ZionEvent e, string param)
        {
            if (e.source is ZionShowModalEventInterface && param != null)
            {
                ZionShowModalEventInterface source = e.source as ZionShowModalEventInterface;
                source.ShowModalEventPresentDialog(param);
            }
        }

        /// <summary>
        /// Passes param to the source's OpenUrlEventOpenUrl; other sources or a null param do
        /// nothing.
        /// </summary>
        private void ElbevanOpenUrl(ZionEvent e, string param)
        {
            if (e.source is ZionOpenUrlEventInterface && param != null)
            {
                ZionOpenUrlEventInterface source = e.source as ZionOpenUrlEventInterface;
                source.OpenUrlEventOpenUrl(param);
            }
        }

        private void ElbevanFocusContainer(ZionEvent e, string param)
        {
            if (e.source is ZionIntValueChangeEventInterface && param != null)
            {
                ZionIntValueChangeEventInterface source = e.source as ZionIntValueChangeEventInterface;
                int index = source.IntValueChangeEventGetValue();

                GameObject target = ZionSingleton<ZionLobbyManager>.Instance.GetWidgetObject(param);
                if (target != null)
                {
                    WidgetGroup widgetGroup = target.GetComponent<WidgetGroup>();
                    // Passing true includes inactive children, so item indices count hidden items
                    // too; an index outside the array is ignored.
                    IWidgetGroupItem[] itemArray = widgetGroup.GetComponentsInChildren<IWidgetGroupItem>(true);

                    if (index >= 0 && index < itemArray.Length)
                    {
                        widgetGroup.WidgetGroupItemFocus(itemArray[index]);
                    }
                }

            }
        }

        /// <summary>
        /// Makes one item of a group the only interactive one: every item returns to zero offset
        /// with its collider off, then the item at the source's index becomes active, is focused,
        /// moved 5 units toward negative z and gets its collider back. An out-of-range index leaves
        /// all items reset and none focused.
        /// </summary>
        private void ElbevanFocusSingleContainer(ZionEvent e, string param)
        {
            if (e.source is ZionIntValueChangeEventInterface && param != null)
            {
                ZionIntValueChangeEventInterface source = e.source as ZionIntValueChangeEventInterface;
                int index = source.IntValueChangeEventGetValue();

                GameObject target = ZionSingleton<ZionLobbyManager>.Instance.GetWidgetObject(param);
                if (target != null)
                {
                    WidgetGroup widgetGroup = target.GetComponent<WidgetGroup>();
                    IWidgetGroupItem[] itemArray = widgetGroup.GetComponentsInChildren<IWidgetGroupItem>(true);
                    
                    foreach (IWidgetGroupItem item in itemArray)
                    {
                        item.WidgetTranslate(Vector3.zero);
                        item.WidgetCollider(false);
                    }



                    if (index >= 0 && index < itemArray.Length)
                    {
                        widgetGroup.activeWidgetGroupItem = index;
                        widgetGroup.WidgetGroupItemFocusCurrent();
                        itemArray[index].WidgetTranslate(new Vector3(0, 0, -5f));
                        itemArray[index].WidgetCollider(true);
                    }
                }
            }
        }
	}
}
