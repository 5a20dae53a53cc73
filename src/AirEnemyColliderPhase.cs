/*
 * Lists three phases with explicit values; None is zero, the enum default.
 */
namespace MiraTro
{
	public enum AirEnemyColliderPhase
	{
		None=0,
		Acquisition=1,
		Attack=2,
	}
}
