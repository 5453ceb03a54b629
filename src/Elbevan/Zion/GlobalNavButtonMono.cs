/*
 * Drives one entry of the global navigation panel. The serialized buttonType decides what a click
 * does, and Start hides the Home and Sideload entries according to LocalConfig. Hovering tints the
 * Image grey, and leaving or clicking returns it to white. After any click the button asks its
 * GlobalNavControlsMono to collapse the panel. Sideload buttons also follow theater status and
 * VR-mode messages after Start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Elbevan.Zion
{
    public class GlobalNavButtonMono : MonoBehaviour, IPointerClickHandler, IPointerExitHandler, IPointerEnterHandler
    {
        public GlobalNavButtonType buttonType;
        /// <summary>
        /// Optional. When it is unassigned, a click still runs its action but skips collapsing the
        /// panel.
        /// </summary>
        public GlobalNavControlsMono globalNavControls;

        /// <summary>
        /// Cached in Awake. Every use checks it for null, so a button without an Image still
        /// handles clicks.
        /// </summary>
        private Image mImage;

        private void Awake()
        {
            ZionSingleton<ZionMessageCenter>.Instance.AddMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);
            //All GlobalNavButtons have the same mono, so get the image component here, before any VR-mode message, so we can manipulate it for various types of buttons
            mImage = GetComponent<Image>();
        }

        private void Start()
        {
            ZionSingleton<ZionWhitelist>.Instance.AddWhitelistOverride(gameObject);

            switch (buttonType)
            {
                // Sideload is shown only when there is side-load content and the home link is
                // enabled. A shown button then hides itself while a theater is playing, through
                // SideloadTheaterHandler.
                case GlobalNavButtonType.Sideload:
                    if (!ZionSingleton<LocalConfig>.Instance.hasSideLoadContent || !ZionSingleton<LocalConfig>.Instance.showHomeNavLink)
                    {
                        gameObject.SetActive(false);
                    }
                    else
                    {
                        ZionSingleton<ZionTheaterManager>.Instance.OnTheaterStatus += SideloadTheaterHandler;
                    }
                    break;

                case GlobalNavButtonType.Home:
                    if (!ZionSingleton<LocalConfig>.Instance.showHomeNavLink)
                    {
                        gameObject.SetActive(false);
                    }
                    break;
            }
        }

        private void OnDestroy()
        {
            if (ZionSingleton<ZionMessageCenter>.HasInstance())
                ZionSingleton<ZionMessageCenter>.Instance.RemoveMessageHandler(ZionMessageFormat.OnVRMode, OnVRMode);

            // Removes the theater subscription whenever side-load content exists, including when
            // Start hid the button without subscribing. In C#, removing a delegate that was never
            // added leaves the event unchanged.
            if (buttonType == GlobalNavButtonType.Sideload)
            {
                if (ZionSingleton<LocalConfig>.HasInstance())
                {
                    if (ZionSingleton<LocalConfig>.Instance.hasSideLoadContent)
                        ZionSingleton<ZionTheaterManager>.Instance.OnTheaterStatus -= SideloadTheaterHandler;
                }
            }
        }

        private void SideloadTheaterHandler(bool inTheater)
        {
            // inTheater true deactivates the whole GameObject, and false shows it again.
            gameObject.SetActive(!inTheater);
        }

        /// <summary>
        /// Back is 1, so the implicit values run Sideload 2, Info 3, AllWorlds 4. Unity stores the
        /// buttonType field by these numbers, so reordering or renumbering changes which type
        /// existing scenes select.
        /// </summary>
        public enum GlobalNavButtonType
        {
            Home = 0,
            Back = 1,
            Sideload,
            Info,
            AllWorlds
        }

        public void OnPointerClick(PointerEventData data)
        {
            switch (buttonType)
            {
                case GlobalNavButtonType.Back:
                    ZionSingleton<ZionController>.Instance.currentBackPressedHandler();
                    break;
                case GlobalNavButtonType.Home:

                    ZionSingleton<ZionController>.Instance.NavigateHome();
                    break;
                case GlobalNavButtonType.Sideload:

                    ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.ShowSideloadWorld, ZionMessageFormat.LaunchReferrer, "web");
                    break;
                case GlobalNavButtonType.Info:
                    ZionSingleton<ZionLobbyManager>.Instance.InfoDialog();
                    break;
                case GlobalNavButtonType.AllWorlds:
                    // Does nothing when no ZionGlobalModalAllWorlds sits on the same GameObject.
                    if (GetComponent<ZionGlobalModalAllWorlds>() != null)
                    {
                        GetComponent<ZionGlobalModalAllWorlds>().ShowAllWorlds();
                    }
                    break;
                default:
                    break;
            }

            // Runs for every button type, including AllWorlds without its modal. It clears the
            // grey hover tint and closes the panel.
            if (mImage != null)
            {
                mImage.color = Color.white;
            }
            if (globalNavControls)
            {
                globalNavControls.CollapseControls();
            }
        }

        public void OnPointerEnter(PointerEventData data)
        {
            if (mImage != null)
            {
                mImage.color = Color.grey;
            }
        }

        public void OnPointerExit(PointerEventData data)
        {
            if (mImage != null)
            {
                mImage.color = Color.white;
            }
        }

        public void OnVRMode(string messageType, Dictionary<string, object> jsonDict)
        {
            if (buttonType == GlobalNavButtonType.Sideload)
            {
                if (mImage != null)
                {
                    // A missing VRMode key reads as false, which keeps the Sideload image visible.
                    // Other button types ignore the message.
                    mImage.enabled = !jsonDict.GetBoolean(ZionMessageFormat.VRMode, false);
                }
            }
        }
    }
}
