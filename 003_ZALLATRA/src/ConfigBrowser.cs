namespace ZALLATRA;

/// <summary>
/// The configuration screen an ExcelConfigForm is opened for; SwitchSheet opens it with
/// ES_SWITCH_SHEET.
/// </summary>
public enum ConfigBrowser
{
    ES_SWITCH_SHEET
}
