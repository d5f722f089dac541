/// <summary>
/// Tile names in the surface material used by the menu background.
/// </summary>
internal static class Asset
{
	public const string BG_Menu = "BG_Menu";
	public const string BG_Birds = "BG_Birds";
	public const string BG_Set_Blackout = "BG_Set_Blackout";
}
