/*
 * Declares an internal class with only an empty constructor.
 */
namespace meedit60
{
	internal class MatchAlgorithms
	{
		public MatchAlgorithms()
		{
		}
	}
}
