/*
 * Runs a fade-out and fade-in screen transition as a per-frame state machine. StartTransition sets
 * request bits and a status callback. Update then moves _status from Idle through the out states,
 * a middle state that can hold while waitInTransition is set, and the in states back to Idle.
 * DOTween fades of the cover's images end each fade phase through SetTransition. A whitelist layer
 * is added when the fade-out starts and is cleared at the end or on a restart.
 */
namespace Elbevan.Zion
{
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;

public class ZionTransition : MonoBehaviour
{
    public Canvas transitionCover; 
    public float transitionOutSeconds = 1f;
    public float transitionInSeconds = 1f;

    /// <summary>
    /// When true, Update holds in OnTransitionMiddle after the fade-out until ContinueTransition
    /// clears it; the end of the fade-in also resets it.
    /// </summary>
    private bool waitInTransition;

    public delegate void OnStatusChanged(Status currentStatus, ZionTransition transition);

    public enum EventFlag
    {
        TransitionOut = 1 << 0,
        TransitionIn = 1 << 1,
    };

    public enum Status
    {
        Idle,                       //0
        OnTransitionOutStart,       //1
        OnTransitionOut,            //2
        OnTransitionOutEnd,         //3
        OnTransitionMiddle,         //4
        OnTransitionInStart,        //5
        OnTransitionIn,             //6
        OnTransitionInEnd,          //7
        None = -1,                  // no transition yet
        /// <summary>
        /// Ready has the same value as Idle, so no comparison can tell them apart. _status starts
        /// at 0 (Idle), not None.
        /// </summary>
        Ready = Idle                // a transition has finished
    };

    private OnStatusChanged onStatusChanged;

    private Status _status;
    Status _prevStatus;

    /// <summary>
    /// True from StartTransition until the end of the fade-in drops the callback. A transition
    /// started with a null callback reports false throughout.
    /// </summary>
    public bool IsTransitioning()
    {
        return onStatusChanged != null;
    }

    private uint _eventFlags;
    private uint _disabledEventMask;
    WhitelistLayerId _whitelistLayerId;

    /// <summary>
    /// The requests are applied before the new callback is stored, so any events StartTransitionIn
    /// replays on a restart go to the previous callback. Passing transitionIn false while idle
    /// gives a fade-out that stays in the middle state.
    /// </summary>
    public void StartTransition(bool transitionOut, bool transitionIn, bool waitInTransition, OnStatusChanged statusChangeDelegate )
    {
        if (transitionOut)
            StartTransitionOut();
        if(transitionIn)
            StartTransitionIn();
        this.waitInTransition = waitInTransition;
        onStatusChanged = statusChangeDelegate;
    }

    private void StartTransitionOut()
    {
        _eventFlags |= (uint)EventFlag.TransitionOut;
    }

    private void StartTransitionIn()
    {

        Logger.DebugLog("StartTransition: " + _eventFlags);

        // From Idle the in-request is only queued. Otherwise the running transition is cancelled:
        // its tweens are killed so their OnComplete cannot later jump the new run to an end state.
        // The old callback is then sent every status from the current one through
        // OnTransitionInEnd.
        if (_status == Status.Idle)
        {
            _eventFlags |= (uint)EventFlag.TransitionIn;
        }
        else
        {
            Logger.DebugLog("Canceling the transition and starting over");

            if (transitionCover != null)
            {
                Image[] coverImages = transitionCover.GetComponentsInChildren<Image>(true);
                foreach (Image image in coverImages)
                {
                    DOTween.Kill(image);
                }

            }

            if (onStatusChanged != null)
            {
                switch (_status)
                {
                    case Status.OnTransitionOutStart:
                        onStatusChanged(Status.OnTransitionOutStart, this);
                        onStatusChanged(Status.OnTransitionOut, this);
                        onStatusChanged(Status.OnTransitionOutEnd, this);
                        onStatusChanged(Status.OnTransitionMiddle, this);
                        onStatusChanged(Status.OnTransitionInStart, this);
                        onStatusChanged(Status.OnTransitionIn, this);
                        onStatusChanged(Status.OnTransitionInEnd, this);
                        break;
                    case Status.OnTransitionOut:
                        onStatusChanged(Status.OnTransitionOut, this);
                        onStatusChanged(Status.OnTransitionOutEnd, this);
                        onStatusChanged(Status.OnTransitionMiddle, this);
                        onStatusChanged(Status.OnTransitionInStart, this);
                        onStatusChanged(Status.OnTransitionIn, this);
                        onStatusChanged(Status.OnTransitionInEnd, this);
                        break;
                    case Status.OnTransitionOutEnd:
                        onStatusChanged(Status.OnTransitionOutEnd, this);
                        onStatusChanged(Status.OnTransitionMiddle, this);
                        onStatusChanged(Status.OnTransitionInStart, this);
                        onStatusChanged(Status.OnTransitionIn, this);
                        onStatusChanged(Status.OnTransitionInEnd, this);
                        break;
                    case Status.OnTransitionMiddle:
                        onStatusChanged(Status.OnTransitionMiddle, this);
                        onStatusChanged(Status.OnTransitionInStart, this);
                        onStatusChanged(Status.OnTransitionIn, this);
                        onStatusChanged(Status.OnTransitionInEnd, this);
                        break;
                    case Status.OnTransitionInStart:
                        onStatusChanged(Status.OnTransitionInStart, this);
                        onStatusChanged(Status.OnTransitionIn, this);
                        onStatusChanged(Status.OnTransitionInEnd, this);
                        break;
                    case Status.OnTransitionIn:
                        onStatusChanged(Status.OnTransitionIn, this);
                        onStatusChanged(Status.OnTransitionInEnd, this);
                        break;
                    case Status.OnTransitionInEnd:
                        onStatusChanged(Status.OnTransitionInEnd, this);
                        break;
                    default:
                        break;
                }
            }
            // Restarts from Idle with both flags set, so the new transition fades out again before
            // fading in; its out-start adds a new whitelist layer, so this one's is cleared here.
            ZionSingleton<ZionWhitelist>.Instance.ClearWhitelistLayer(_whitelistLayerId);
            _status = Status.Idle;
            _eventFlags |= (uint)EventFlag.TransitionOut;
            _eventFlags |= (uint)EventFlag.TransitionIn;
            
        }
        
    }

    /// <summary>
    /// Releases a transition held in OnTransitionMiddle; the fade-in starts on the next Update if
    /// an in-request is pending.
    /// </summary>
    public void ContinueTransition()
    {
        waitInTransition = false;
    }

    void Start()
    {
    }

    void Update()
    {
        // Over a full run the callback hears OutStart, Out, OutEnd, Middle, InStart, In and InEnd
        // once each, on successive frames. States set inside this switch are reported by the
        // change check at its end.
        _prevStatus = _status;
        switch (_status)
        {
            case Status.Idle:
                // With no fade-out pending, a pending fade-in starts from Idle; otherwise the
                // fade-out goes first and the in-flag waits for the middle state.
                if ((_eventFlags & (uint)EventFlag.TransitionOut) == 0)
                {
                    if ((_eventFlags & (uint)EventFlag.TransitionIn) != 0)
                    {
                        _status = Status.OnTransitionInStart;
                        _eventFlags &= ~((uint)EventFlag.TransitionIn);
                    }
                }
                else if ((_disabledEventMask & (uint)EventFlag.TransitionIn) == 0 && (_eventFlags & (uint)EventFlag.TransitionOut) != 0)
                {

                    _status = Status.OnTransitionOutStart;
                    _eventFlags &= ~((uint)EventFlag.TransitionOut);

                }
                break;
            case Status.OnTransitionOutStart:
                _status = Status.OnTransitionOut;
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventTransitionStart);
                // Adds a whitelist layer with an empty object list for the length of the
                // transition. Its id is kept so the end of the fade-in or a restart can clear it.
                _whitelistLayerId = ZionSingleton<ZionWhitelist>.Instance.AddWhitelistLayer( new List<GameObject>(), false);

                if (transitionCover != null)
                {
                    // Snaps the cover to transparent before showing it, so it fades from alpha 0
                    // rather than its last alpha. With no cover set, nothing calls SetTransition
                    // and the state stays in OnTransitionOut.
                    TransitionCoverFade(0, 0 );
                    transitionCover.gameObject.SetActive(true);
                    TransitionCoverFade(1, transitionOutSeconds)
                        .OnComplete( () => {
                            SetTransition(Status.OnTransitionOutEnd);
                            });
                }
                break;
            case Status.OnTransitionOut:

                break;
            case Status.OnTransitionOutEnd:
                // Set by the fade's callback between Updates, so it is reported here before the
                // change check below reports the middle state.
                if (onStatusChanged != null)
                {
                    onStatusChanged(_status, this);
                }
                _status = Status.OnTransitionMiddle;

                break;
            
            case Status.OnTransitionMiddle:
                // With fade-in disabled the transition returns to Idle here, and the callback and
                // whitelist layer are left in place.
                if ((_disabledEventMask & (uint)EventFlag.TransitionIn) != 0)
                {
                    _status = Status.Idle;
                }
                else if ((_eventFlags & (uint)EventFlag.TransitionIn) != 0 && !waitInTransition)
                {
                    _status = Status.OnTransitionInStart;
                    _eventFlags &= ~((uint)EventFlag.TransitionIn);
                }
                break;
            
            case Status.OnTransitionInStart:
                _status = Status.OnTransitionIn;
                if (transitionCover != null)
                {
                    transitionCover.gameObject.SetActive(true);
                    // A fade-in started from Idle without a fade-out begins from whatever alpha
                    // the cover images already have.
                    TransitionCoverFade(0, transitionInSeconds)
                        .OnComplete(() => SetTransition(Status.OnTransitionInEnd));
                }
                break;
            case Status.OnTransitionIn:
                break;
            case Status.OnTransitionInEnd:
                // Cleans up in order: whitelist layer, wait flag, cover, end message, then the
                // final callback. The callback is dropped before returning to Idle, so the change
                // check reports nothing and IsTransitioning turns false.
                ZionSingleton<ZionWhitelist>.Instance.ClearWhitelistLayer(_whitelistLayerId);
                waitInTransition = false;
                transitionCover.gameObject.SetActive(false);
                ZionSingleton<ZionMessageCenter>.Instance.SendMessageOfTypeAndParams(ZionMessageFormat.UsageEventTransitionEnd);

                if (onStatusChanged != null )
                {
                    onStatusChanged(_status, this);
                    onStatusChanged = null;
                }
                _status = Status.Idle;
                break;
        }

        if( onStatusChanged != null && _prevStatus != _status)
        {
            onStatusChanged( _status, this);
        }
    }

    /// <summary>
    /// Called from tween callbacks; the next Update reports the new status in its own case, since
    /// that Update first copies it into _prevStatus.
    /// </summary>
    void SetTransition(Status status)
    {
        _status = status;
    }

    /// <summary>
    /// Sets the AudioSource on the lobby manager's object to value and stops playback when value is
    /// exactly 0. It does nothing if that object has no AudioSource.
    /// </summary>
    void UpdateBackgroundMusicVolume(float value)
    {
        AudioSource src = ZionSingleton<ZionLobbyManager>.Instance.GetComponent<AudioSource>();
        if (src != null)
        {
            src.volume = value;
            if (value == 0)
            {
                src.Stop();
            }
        }
    }

    /// <summary>
    /// Starts the same fade on every Image under the cover, including inactive ones, and returns
    /// only the last tween. A caller's OnComplete therefore follows that one image. Returns null
    /// when there is no cover or no images.
    /// </summary>
    Tweener TransitionCoverFade(float alpha, float duration)
    {
        Tweener result = null;
        if (transitionCover != null)
        {
            Image[] coverImages = transitionCover.GetComponentsInChildren<Image>(true);
            foreach (Image image in coverImages)
            {
                result = image.DOFade(alpha, duration);
            }
        }
        return result;
    }
}

}
