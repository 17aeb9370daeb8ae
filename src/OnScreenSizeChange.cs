/// <summary>
/// Parameterless void callback type, so handlers receive no size values.
/// </summary>
public delegate void OnScreenSizeChange();
