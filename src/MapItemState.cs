/*
 * Lists map item states; None, not Dead, is zero and the default.
 */
namespace MiraTro
{
	public enum MapItemState
	{
		None,
		Dead,
		Alive,
		Spawning,
		Dying,
	}
}
