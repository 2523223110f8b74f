/*
 * Kinds of high score list; HighscoresManager builds both its tops as RankingList.
 */
namespace ElriNex
{
	public enum HighScoreListType
	{
		HighScoresList,
		RankingList
	}
}
