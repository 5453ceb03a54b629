/*
 * Declares custom pointer-event callbacks for taps, swipes and hover states. Each interface
 * extends IEventSystemHandler, which Unity's ExecuteEvents requires, so components implementing
 * them can be targeted through the event system with the PointerEventData of the triggering input.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Elbevan.Zion
{
    public interface IZionMonoTapHandler : IEventSystemHandler
    {
        void OnMonoTap(PointerEventData eventData);
    }

    public interface IZionPriorityTapHandler : IEventSystemHandler
    {
        void OnPriorityTap(PointerEventData eventData);
    }

    public interface IZionSwipeHandler : IEventSystemHandler
    {
        void OnSwipe(PointerEventData eventData, SwipeDirection direction);
    }

    public interface IZionHoverEvent : IEventSystemHandler
    {
        void OnZionHover(PointerEventData eventData);
    }

    public interface IZionTwoStateHoverEvents : IEventSystemHandler
    {
        void OnTwoStateHoverEnter(PointerEventData eventData);
        void OnTwoStateHoverExit(PointerEventData eventData);
        void OnTwoStateHoverClick(PointerEventData eventData);
    }
}
