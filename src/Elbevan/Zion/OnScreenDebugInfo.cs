using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace Elbevan.Zion
{
  /// <summary>
  /// Visibility is reapplied to uiRoot every frame, so toggling uiRoot elsewhere is overwritten on
  /// the next Update.
  /// </summary>
  public class OnScreenDebugInfo : ZionSingleton<OnScreenDebugInfo> {
    void Start () {
    }

    void Update() {
      if (ZionController.Instance.GetKeyUp(ZionKey.ToggleDebugInformationKey)) {
        isVisible = !isVisible;
      }

      if (uiRoot) {
        uiRoot.SetActive (isVisible);
      }
    }

    /// <summary>
    /// Silently drops the message when no instance exists yet.
    /// </summary>
    static public void AppendMessage (string message) {
      if (HasInstance ()) {
        Instance.AppendMessageInstance (message);
      }
    }

    public void AppendMessageInstance (string message) {
      if (text == null) {
        return;
      }

      _messages.Enqueue(message);
      text.text += "\n" + message;

      // Post-increment compares the old count, so trimming starts only once maxLines + 2 lines are
      // held; each later call removes one leading line, and its message from the queue.
      if (_numMessages++ > maxLines) {
        text.text = text.text.Substring(text.text.IndexOf('\n') + 1);
        _messages.Dequeue();
      }
    }

    public Text text;
    public GameObject uiRoot;

    public int maxLines = 10;
    Queue _messages = new Queue();
    int _numMessages = 0;

    public bool isVisible = false;
  }
}
