/// <summary>
/// Raised by StateEvents when a state is entered or left; handlers take no arguments.
/// </summary>
public delegate void StateChangedHandler();
