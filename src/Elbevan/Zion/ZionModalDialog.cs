using System.Collections.Generic;
using UnityEngine;

namespace Elbevan.Zion
{
  public class ZionModalDialog : MonoBehaviour
  {
    public delegate void OnOk();

    public delegate void OnCancel();

    public enum ShowStyle
    {
      NoChange,
      AttachToGameObject
    }

    public enum BackgroundStyle
    {
      DoNothing,
      HideAll
    }

    protected OnOk onOk;
    protected OnCancel onCancel;

    public ZionButton okButton;
    public ZionButton cancelButton;

    // UI Offset when we pop it up.
    public Vector3 localOffset;

    // The backgroundStyle and showStyle decide how we show it.
    public BackgroundStyle backgroundStyle;
    public ShowStyle showStyle;

    // The actual transform so we can apply local offset.
    public Transform localTransform;
    public AudioSource audioSource;
    public AudioClip closeSound;

    // Whitelist ourselves while we're shown, so only our own controls take input.
    private WhitelistLayerId _whitelistLayerId;

    // List of previously-active gameobjects we're altering.
    private List<GameObject> _changedList = new List<GameObject>();

    public void OnEnable()
    {
      if (okButton)
      {
        okButton.onPointerClickCallback = OnOkButtonClick;
      }

      if (cancelButton)
      {
        cancelButton.SetPlayAltSound(true);
        cancelButton.onPointerClickCallback = OnCancelButtonClick;
      }
    }

    public void OnDisable()
    {
      if (okButton)
      {
        // Detached while disabled so a hidden dialog's buttons fire nothing.
        okButton.onPointerClickCallback = null;
      }

      if (cancelButton)
      {
        cancelButton.onPointerClickCallback = null;
      }
    }

    void Update()
    {
      // The else makes OK win if both keys are released in the same frame.
      if (ZionSingleton<ZionController>.Instance.GetKeyUp(ZionKey.ModalDialogOk))
      {
        // A null button is passed because the key path has no button; the handlers ignore it.
        OnOkButtonClick(null);
      }
      else if (ZionSingleton<ZionController>.Instance.GetKeyUp(ZionKey.ModalDialogCancel))
      {
        OnCancelButtonClick(null);
      }
    }

    // Show the ZionModalDialog
    public void ShowDialog(GameObject gameObjectAttachTo, OnOk onOk, OnCancel onCancel, bool useWhitelist = true)
    {
      // A repeated ShowDialog replaces the handlers, so one press runs only the latest ones.
      this.onOk = onOk;
      this.onCancel = onCancel;

      // Runs before activating this dialog, because FindObjectsOfType skips inactive objects; if
      // the dialog is a root object, this keeps it from hiding itself.
      DoBackground();

      gameObject.SetActive(true);

      DoStyle(gameObjectAttachTo);

      if (useWhitelist)
      {
        // Collect colliders to whitelist.
        List<GameObject> colliders = new List<GameObject>();
        // Passing true includes colliders on inactive children, so controls shown later are
        // already whitelisted.
        foreach (Collider c in GetComponentsInChildren<Collider>(true))
        {
          colliders.Add(c.gameObject);
        }

        // Add, for now, granted that all these are colliders. The layer of a show that was not
        // hidden yet is cleared first, so no layer of ours is left behind.
        ZionSingleton<ZionWhitelist>.Instance.ClearWhitelistLayer(_whitelistLayerId);
        _whitelistLayerId = ZionSingleton<ZionWhitelist>.Instance.AddWhitelistLayer(colliders, false);
      }
    }

    public void HideDialog()
    {

      // Clear the whitelist first.
      ZionSingleton<ZionWhitelist>.Instance.ClearWhitelistLayer(_whitelistLayerId);

      this.onOk = null;
      this.onCancel = null;

      UndoBackground();

      gameObject.SetActive(false);
    }

    // Known children have to update their position manually.
    public virtual void UpdateDialogPosition(Vector3 position, Quaternion rotation)
    {

    }

    protected void OnOkButtonClick(ZionButton zionButton)
    {
      if (ZionSingleton<ZionController>.Instance.UserInteractionDisabled())
      {
        Logger.DebugLog("---- Modal OnOkButtonClick, but ZionController UserInteractionDisabled. Ignore user input. ----");
        return;
      }

      if (onOk != null)
        onOk();
    }

    protected void OnCancelButtonClick(ZionButton zionButton)
    {
      if (ZionSingleton<ZionController>.Instance.UserInteractionDisabled())
      {
        Logger.DebugLog("---- Modal OnOkButtonClick, but ZionController UserInteractionDisabled. Ignore user input. ----");
        return;
      }

      if (onCancel != null)
        onCancel();

      // Plays only on cancel, after the callback has run.
      ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParamsAsync(
          ZionMessageFormat.PlaySoundMessageType,
          new object[] { ZionMessageFormat.PlaySoundURL, "close_sfx.ogg" });
    }

    private void DoBackground()
    {
      if (backgroundStyle == BackgroundStyle.HideAll)
      {
        // Hide any active root objects -- except for the core managers
        // and the input module. The list is emptied by UndoBackground, so a repeated show keeps
        // what the first one hid.
        // Only active objects are returned; filtering to active roots means hiding a root also
        // hides its whole subtree.
        foreach (Transform t in GameObject.FindObjectsOfType<Transform>())
        {

          if (t.parent == null
            && t.gameObject.activeSelf == true
            && ZionSingleton<ZionController>.Instance.gameObject != t.gameObject
            && ZionSingleton<ZionDeviceManager>.Instance.gameObject != t.gameObject
            && ZionSingleton<ZionMessageCenter>.Instance.gameObject != t.gameObject
            && ZionSingleton<ZionTheaterManager>.Instance.gameObject != t.gameObject
            && ZionSingleton<ZionDownloadManager>.Instance.gameObject != t.gameObject
            && ZionSingleton<ZionGaze>.Instance.gameObject != t.gameObject
            && ZionSingleton<ZionController>.Instance.zionInputModule.gameObject != t.gameObject
            )
          {
            t.gameObject.SetActive(false);
            // Records exactly what was hidden, so UndoBackground reactivates only these and leaves
            // roots that were already inactive alone.
            _changedList.Add(t.gameObject);
          }
        }

        if (ZionSingleton<ZionTheaterManager>.Instance.IsPlaying())
        {
          ZionSingleton<ZionTheaterManager>.Instance.Dim();
        }
      }
    }

    private void UndoBackground()
    {
      if (backgroundStyle == BackgroundStyle.HideAll)
      {
        foreach (GameObject go in _changedList)
        {
          go.SetActive(true);
        }
        _changedList.Clear();

        // Undims only if video is still playing at hide time, mirroring the check in DoBackground.
        if (ZionSingleton<ZionTheaterManager>.Instance.IsPlaying())
        {
          ZionSingleton<ZionTheaterManager>.Instance.Undim();
        }
      }

    }

    private void DoStyle(GameObject gameObjectAttachTo)
    {
      // Without a target, the dialog keeps its current pose and localOffset is not applied.
      if (showStyle == ShowStyle.AttachToGameObject && gameObjectAttachTo != null)
      {
        transform.position = gameObjectAttachTo.transform.position;
        transform.rotation = gameObjectAttachTo.transform.rotation;

        if (localTransform != null)
        {
          localTransform.localPosition = localOffset;
        }
      }
    }
  }
}
