using System;

namespace Zentatec
{
  /**
   * This class is designed to manage application states in a session or memory-temporary storage.
   * It can only retain states as long as the application runs.
   */
  public class AppState : ICloneable
  {
    private static readonly Lazy<AppState> _instance =
        new Lazy<AppState>(() => new AppState());

    public string StateName { get; }
    public Type StateType { get; private set; }
    public object CurrentState { get; private set; }
    public object PreviousState { get; private set; }
    public static AppState Instance => _instance.Value;
    public bool ShowPopup { get; set; }
    public string PopupMessage { get; set; }
    public string PopupHeader { get; set; }

    /// <summary>
    /// StateType is taken from the first value and never changes, even after a value of another
    /// type is stored.
    /// </summary>
    public AppState(string stateName, object initialState)
    {
      StateName = stateName;
      StateType = initialState != null ? initialState.GetType() : typeof(object);
      CurrentState = initialState;
    }

    public AppState()
    {
      ShowPopup = false;
      PopupMessage = string.Empty;
      PopupHeader = string.Empty;

    }
    public void SetState(object newState)
    {
      PreviousState = CurrentState;
      CurrentState = newState;
    }
    public void SetstringState(object newState)
    {
      PreviousState = CurrentState;
      CurrentState = newState;
    }

    public void SetCurrentState(object currentState)
    {
      CurrentState = currentState;
    }

    public void SetPreviousState(object previousState)
    {
      PreviousState = previousState;
    }

    public object Clone()
    {
      // The current value is passed to the constructor; StateType and the popup fields are then
      // copied, so the copy matches the original.
      AppState clonedState = new AppState(StateName, CurrentState);
      clonedState.PreviousState = PreviousState;
      clonedState.StateType = StateType;
      clonedState.ShowPopup = ShowPopup;
      clonedState.PopupMessage = PopupMessage;
      clonedState.PopupHeader = PopupHeader;
      return clonedState;
    }
  }
}
