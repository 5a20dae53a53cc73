namespace MiraTro
{
	/// <summary>
	/// Pixel sizes of the map's height layers: one layer is 7 height units above the last, and a
	/// tile sprite is 16 pixels tall.
	/// </summary>
	public static class DisplayPixelLayerDepth
	{
		public const float BASEHEIGHT = 7;
		public const float VISUALHEIGHT = 16;
	}
}
