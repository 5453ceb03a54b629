/// <summary>
/// Three parameterless callbacks for gaze entering, leaving and triggering.
/// </summary>
public interface IGvrGazeResponder
{
    void OnGazeEnter();
    void OnGazeExit();
    void OnGazeTrigger();
}
