/*
 * Lists two update layers: First has value zero, Last value one.
 */
namespace MiraTro
{
	public enum UpdateLayer
	{
		First,
		Last,
	}
}
