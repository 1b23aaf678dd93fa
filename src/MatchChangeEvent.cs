/*
 * Enumerates the kinds of change that can happen during a match.
 */
namespace MyFootballData
{
	public enum MatchChangeEvent
	{
		GoalA,
		GoalB,
		GoalAB,
		YellowCardA,
		YellowCardB,
		YellowCardAB,
		RedCardA,
		RedCardB,
		RedCardAB,
		EndMatch,
		StartMatch,
		Sub,
		None
	}
}
