/// <summary>
/// Message texts of the upgrade prompt. Their wording is not known, so each is a placeholder of
/// its own name.
/// </summary>
internal static class Text
{
	public const string MSG_UPGRADE_ERROR = "MSG_UPGRADE_ERROR";
	public const string MSG_UPGRADE_CANNOT = "MSG_UPGRADE_CANNOT";
	public const string MSG_UPGRADE_TRIAL = "MSG_UPGRADE_TRIAL";
}
