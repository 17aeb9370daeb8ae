/// <summary>
/// A callback type taking no arguments and giving back no result.
/// </summary>
public delegate void locationMarkerDelegate();
