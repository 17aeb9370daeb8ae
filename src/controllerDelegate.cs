/// <summary>
/// A parameterless callback type with no return value, called as-is.
/// </summary>
public delegate void controllerDelegate();
