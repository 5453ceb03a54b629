/*
 * Rolls the container's rows along the curve one row at a time. Next and Previous both go through
 * ScrollTo, which checks the row is in range and sets currentRow. It then tweens listPosition
 * toward that row, with UpdateRows on every tween step, and marks the matching indicator. Init and
 * ClearRows stop the tween, because a running tween would keep writing listPosition over the reset
 * or cleared rows.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

namespace Elbevan.Zion
{
	/// <summary>
	/// The scroll-grid's stream: a StreamContainer whose rows roll along the curve one row per
	/// step, by swipe or by its next/prev buttons, with one gallery indicator per row position.
	/// </summary>
	public class StreamRoller : StreamContainer
	{
		public bool showBackground;
		public ZionButton next;
		public ZionButton prev;
		public ArcLayout galleryIndicatorsLayout;
		public float scrollDuration = 0.5f;
		private int currentRow;

		/// <summary>
		/// The click handlers read scrollDuration at click time. Unlike NextInputAction and
		/// PreviousInputAction, button clicks send no gesture event.
		/// </summary>
		void Start()
		{
			if (next != null)
				next.onPointerClickCallback += delegate(ZionButton b) { Next(scrollDuration); };
			if (prev != null)
				prev.onPointerClickCallback += delegate(ZionButton b) { Previous(scrollDuration); };
		}

		public override void SetupSubclassWidgetElement(MarkupVersion markupVersion, Dictionary<string, object> styleDict, params object[] data)
		{
			if (backgroundCanvas != null && styleDict != null)
			{
				SetupContainerBackground(styleDict);
				showBackground = backgroundCanvas.enabled;
			}
		}

		public override IEnumerator Init()
		{
			// Stops any roll first, so its setter cannot pull listPosition away from 0 after the
			// reset.
			DOTween.Kill(this);
			currentRow = 0;
			listPosition = 0.0f;
			UpdateIndicators();
			return base.Init();
		}

		public override void ClearRows()
		{
			DOTween.Kill(this);
			base.ClearRows();
		}

		public void NextInputAction()
		{
			if (Next(scrollDuration))
				SendGestureEvent(ZionMessageFormat.UsageActionGalleryNext);
		}

		public void PreviousInputAction()
		{
			if (Previous(scrollDuration))
				SendGestureEvent(ZionMessageFormat.UsageActionGalleryPrevious);
		}

		public bool Next(float duration)
		{
			return ScrollTo(currentRow + 1, duration);
		}

		public bool Previous(float duration)
		{
			return ScrollTo(currentRow - 1, duration);
		}

		/// <summary>
		/// Tweens the list position to the row; a row outside the list is not scrolled to.
		/// </summary>
		private bool ScrollTo(int row, float duration)
		{
			// With 3 rows and currentRow 2, Next asks for row 3 and gets false, and nothing moves;
			// with no rows nothing scrolls.
			if (row < 0 || row >= rows.Count)
				return false;
			currentRow = row;
			// The tween is tagged with this as its id, so killing by this leaves one tween on
			// listPosition; the new roll starts from wherever the old one had reached.
			DOTween.Kill(this);
			// currentRow changes at once, so two quick Next calls from row 0 aim at row 2 while
			// listPosition is still between.
			DOTween.To(() => listPosition, x => { listPosition = x; UpdateRows(); }, (float)row, duration).SetEase(Ease.OutCubic).SetId(this);
			UpdateIndicators();
			return true;
		}

		private void UpdateIndicators()
		{
			if (galleryIndicatorsLayout == null)
				return;
			ZionGalleryIndicator[] indicators = galleryIndicatorsLayout.GetComponentsInChildren<ZionGalleryIndicator>(true);
			// Indicators pair with rows by their order among the layout's children, inactive ones
			// included.
			for (int i = 0; i < indicators.Length; i++)
				indicators[i].IsCurrent(i == currentRow);
		}

		private void SendGestureEvent(string action)
		{
			ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventGesture,
				ZionMessageFormat.UsageAction, action,
				ZionMessageFormat.UsageInfoLayoutName, layoutName,
				ZionMessageFormat.UsageInfoMarkupVersion, markupVersion);
		}
	}
}
