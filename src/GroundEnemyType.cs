/*
 * Lists ground enemy kinds; None is zero, so it is the default.
 */
namespace MiraTro
{
	public enum GroundEnemyType
	{
		None,
		Turret1,
		Turret2,
		Turret3,
		Turret4,
		Bunker1,
		RocketLauncher1,
	}
}
