/*
 * Lists display layers; implicit values run upward from VisualBackground at 0 to MapFlyingItems at
 * 21.
 */
namespace MiraTro
{
	public enum DisplayLayer
	{
		VisualBackground,
		MapBackground,
		/// <summary>
		/// Each of the five map layers takes three consecutive values: tiles, shadow, sprites.
		/// </summary>
		MapLayer0Tiles,
		MapLayer0Shadow,
		MapLayer0Sprites,
		MapLayer1Tiles,
		MapLayer1Shadow,
		MapLayer1Sprites,
		MapLayer2Tiles,
		MapLayer2Shadow,
		MapLayer2Sprites,
		MapLayer3Tiles,
		MapLayer3Shadow,
		MapLayer3Sprites,
		MapLayer4Tiles,
		MapLayer4Shadow,
		MapLayer4Sprites,
		MapForeground,
		UI,
		Effects,
		MenuContent,
		MapFlyingItems,
	}
}
