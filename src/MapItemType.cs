/*
 * Lists map item kinds; Empty is zero and the default value.
 */
namespace MiraTro
{
	public enum MapItemType
	{
		Empty,
		Floor,
		IndestructableTile,
		DestructableTile,
		EnemyStructure,
		EnemyGround,
		EnemyAir,
		PlayerShot,
		EnemyMissile,
		EnemyShot,
		Explosion,
		Shadow,
	}
}
