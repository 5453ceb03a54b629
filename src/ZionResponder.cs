using Elbevan.Zion;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The class that represents the base class of the Zion reactions.
/// </summary>
public class ZionResponder : MonoBehaviour
{
    /// <summary>
    /// How this responder decides whether the same object may be selected again; CLASS_BEHAVIOR
    /// defers to RepeatSelectionAllowedForClass.
    /// </summary>
    enum RepeatSelection
    {
        ALLOWED, NOT_ALLOWED, CLASS_BEHAVIOR
    }

    /// <summary>
    /// Not serialized, so any value set in the inspector is dropped; only code can set it.
    /// </summary>
    [NonSerialized]
    public float gazeTimeoutOverride = 0; //set to timeout override, 0 for no change
    private bool _playAltSound = false;

    //By default a gaze reaction can only repeat a seleciton if the class indicates that it can for that interaction
    private RepeatSelection repeatSelection = RepeatSelection.CLASS_BEHAVIOR;

    void Start()
    {
    }

    //Whether the eye looker should play a second sound when the Gaze Reaction is triggered.
    public virtual bool PlayAltSound()
    {
        return _playAltSound;
    }

    public void SetPlayAltSound( bool play )
    {
        _playAltSound = play;
    }

    /// <summary>
    /// Looks for gaze timeout override, returns class default if none exists.
    /// </summary>
    /// <returns>The Gaze timeout in seconds.</returns>
    public virtual float GazeTriggerTimeout()
    {
        // Zero means no override, so a timeout of exactly 0 cannot be requested; falls back to 1.9
        // seconds.
        return (gazeTimeoutOverride != 0) ? gazeTimeoutOverride : 1.9f;
    }
    
    /// <summary>
    /// NOT_ALLOWED always returns false, ALLOWED always true, and CLASS_BEHAVIOR asks the subclass.
    /// </summary>
    public bool RepeatSelectionAllowed()
    {
        if( repeatSelection == RepeatSelection.ALLOWED )
        {
            return true;
        }
        else if( repeatSelection == RepeatSelection.CLASS_BEHAVIOR && RepeatSelectionAllowedForClass() )
        {
            return true;
        }

        return false;
    }

    //Can be overridden to change this behavior
    protected virtual bool RepeatSelectionAllowedForClass()
    {
        return false;
    }
}
