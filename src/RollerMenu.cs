/*
 * Animates a vertical carousel of 3D rows: Next or Previous slides each visible row one slot along
 * rowPositions, brings the hidden spare row in from topPoint or bottomPoint, and sends the row
 * pushed off the far end out to become the new spare. rowList holds visible rows in slot order,
 * and rowLookup maps every row object, spare included, to its renderers. A busy flag blocks
 * further moves until the outgoing row is deactivated, and colors are retweened after each move or
 * focus change.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

using Elbevan.Zion;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class RollerMenu : MonoBehaviour {

  [Serializable]
  public class RollerRow {
    public Transform root;
    public Renderer[] renderers;
  }

  /// <summary>
  /// The setter retweens colors only when the value actually changes; writing the public field
  /// directly skips the tweens.
  /// </summary>
  public bool Focused {
    get { return focused; }
    set {
      if (focused != value) {
        focused = value;
        DoColorTweens();
      }
    }
  }

  /// <summary>
  /// Slot positions in local space; index 0 is the slot nearest topPoint, and there must be at
  /// least as many entries as visible rows.
  /// </summary>
  public Vector3[] rowPositions;
  /// <summary>
  /// Per-slot flag, indexed like rowList, marking the slots drawn in the active color.
  /// </summary>
  public bool[] rowActiveIndex;

  public Vector3 topPoint;
  public Vector3 bottomPoint;

  public Color activeColor;
  public Color dimmedColor;
  public Color invisibleColor;

  public RollerRow[] rows;
  public RollerRow spareRow;

  GameObject spareRowObject;

  List<GameObject> rowList = new List<GameObject>();
  Dictionary<GameObject, RollerRow> rowLookup = new Dictionary<GameObject, RollerRow> ();

  bool busy = false;
  public bool focused = true;

  void Start () {
    foreach (RollerRow row in rows) {
      rowList.Add(row.root.gameObject);

      // An empty renderers array is filled from the row's children, so configuring renderers by
      // hand is optional.
      if (row.renderers.Length == 0) {
        row.renderers = row.root.GetComponentsInChildren<Renderer> ();
      }

      rowLookup.Add (row.root.gameObject, row);
    }

    spareRowObject = spareRow.root.gameObject;

    if (spareRow.renderers.Length == 0) {
      spareRow.renderers = spareRow.root.GetComponentsInChildren<Renderer> ();
    }

    rowLookup.Add (spareRowObject, spareRow);
    // The spare stays hidden until a move brings it in.
    spareRowObject.SetActive(false);

    DoColorTweens ();
  }

  void OnDrawGizmos () {
    Vector3 pos;
    for (int i = 0; i < rowPositions.Length; i++) {
      pos = rowPositions[i];
      Gizmos.DrawWireSphere (transform.TransformPoint (pos), 0.2f);
    }

    Gizmos.color = Color.green;
    Gizmos.DrawWireSphere (transform.TransformPoint (this.topPoint), 0.2f);

    Gizmos.color = Color.red;
    Gizmos.DrawWireSphere (transform.TransformPoint (this.bottomPoint), 0.2f);
  }

  void Update () {
    if (ZionController.Instance.GetKeyUp (ZionKey.RollerMenuNext)) {
      Next ();
    }

    if (ZionController.Instance.GetKeyUp (ZionKey.RollerMenuPrev)) {
      Previous ();
    }

    if (ZionController.Instance.GetKeyUp (ZionKey.RollerMenuToggleFocus)) {
      Focused = !Focused;
    }
  }

  public void Next () {
    if (busy) {
      return;
    }

    busy = true;

    Transform spare = spareRowObject.transform;
    spare.localPosition = topPoint;
    // Zero scale lets the incoming row grow in while it moves to the first slot.
    spare.localScale = Vector3.zero;

    SetRowColor (spareRowObject, invisibleColor);
    spareRowObject.SetActive (true);

    spareRowObject.transform.DOScale (Vector3.one, 0.3f).SetEase (Ease.OutCubic);
    spareRowObject.transform.DOLocalMove (rowPositions[0], 0.3f).SetEase (Ease.OutCubic);
    
    for (int i = 0; i < rowList.Count - 1; i++) {
      rowList[i].transform.DOLocalMove (rowPositions[i + 1], 0.3f).SetEase(Ease.OutCubic);
    }
    // The last row eases out to bottomPoint and leaves the visible set.
    rowList[rowList.Count - 1].transform.DOLocalMove (bottomPoint, 0.3f).SetEase(Ease.InCubic);

    rowList.Insert (0, spareRowObject);
    // With rows A,B,C and spare S, the list becomes S,A,B,C; storing C leaves S,A,B and makes C
    // the next spare.
    StoreRow (rowList [rowList.Count - 1]);

    // spareRowObject now refers to the row just stored, so this tween acts on the outgoing row,
    // not the one brought in.
    spareRowObject.transform.DOLocalMove (bottomPoint, 0.2f).SetEase (Ease.InCubic);

    DoColorTweens ();
  }

  void DoColorTweens () {
    foreach (GameObject row in rowList) {
      int i = rowList.IndexOf (row);
      Color color = activeColor;

      // Active slots show activeColor when focused and dimmedColor otherwise; other slots show
      // dimmedColor when focused and invisibleColor otherwise.
      if (rowActiveIndex [i]) {
        color = focused ? activeColor : dimmedColor;
      } else {
        color = focused ? dimmedColor : invisibleColor;
      }

      TweenRowColor(row, color);
    }

    // The outgoing row is still active until its coroutine runs, so it fades to invisible here.
    if (spareRowObject.gameObject.activeInHierarchy) {
      TweenRowColor (spareRowObject, invisibleColor);
    }
  }

  public void Previous () {
    if (busy) {
      return;
    }

    busy = true;

    Transform spare = spareRowObject.transform;
    spare.localPosition = bottomPoint;

    SetRowColor(spareRowObject, invisibleColor);
    spareRowObject.SetActive(true);

    spareRowObject.transform.DOLocalMove (rowPositions[rowPositions.Length - 1], 0.3f).SetEase (Ease.OutCubic);

    // Rows move up by one slot, the mirror of Next.
    for (int i = rowList.Count - 1; i > 0; i--) {
      rowList[i].transform.DOLocalMove (rowPositions[i - 1], 0.3f).SetEase(Ease.OutCubic);
    }
    rowList[0].transform.DOLocalMove (topPoint, 0.3f).SetEase(Ease.InCubic);

    rowList.Add(spareRowObject);
    StoreRow (rowList [0]);

    spareRowObject.transform.DOLocalMove (topPoint, 0.2f).SetEase (Ease.InCubic);

    DoColorTweens ();
  }

  void StoreRow (GameObject row) {
    rowList.Remove (row);

    this.spareRowObject = row;
    // busy clears 0.35 s later, just after the 0.3 s tweens finish.
    StartCoroutine (StoreRowRoutine (spareRowObject));
  }

  IEnumerator StoreRowRoutine (GameObject row) {
    yield return new WaitForSeconds (0.35f);
    row.SetActive (false);

    busy = false;
  }

  void SetRowColor (GameObject row, Color color) {
    // Throws if the row was not registered in Start.
    RollerRow item = rowLookup [row];
    foreach (Renderer renderer in item.renderers) {
      renderer.material.color = color;
    }
  }

  void TweenRowColor (GameObject row, Color color) {
    RollerRow item = rowLookup [row];
    foreach (Renderer renderer in item.renderers) {
      renderer.GetComponent<Renderer> ().material.DOColor (color, 0.3f);
    }
  }

  public void GrabPositions() {
    // Resizes rowPositions to match rows and copies each row's current local position, so slot i
    // matches where rows[i] sits.
    rowPositions = new Vector3[rows.Length];

    for (int i = 0; i < rows.Length; i++) {
      rowPositions [i] = rows [i].root.localPosition;
    }
  }
}
