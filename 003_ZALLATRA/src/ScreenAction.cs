namespace ZALLATRA;

/// <summary>
/// What the Excel config form is being used for. none is 0, so a form that sets nothing is not in
/// filter mode.
/// </summary>
public enum ScreenAction
{
    none,
    filter
}
