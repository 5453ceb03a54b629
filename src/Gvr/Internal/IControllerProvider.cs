/*
 * Controller backend contract: pause and resume hooks, plus filling a caller-supplied
 * ControllerState.
 */
namespace Gvr.Internal {
  using UnityEngine;

  internal interface IControllerProvider {
    void OnPause();
    void OnResume();
    void ReadState(ControllerState outState);
  }
}
