/*
 * Lists game modes; None comes first, so it is zero and the default.
 */
namespace MiraTro
{
	public enum GameMode
	{
		None,
		Title,
		Help,
		Configure,
		GameWin,
		GameOver,
		Ingame,
	}
}
