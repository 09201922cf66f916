/*
 * Builds random display names from localized terms. It picks a format template, then fills its
 * adjective, noun and name placeholders with randomly indexed terms for the chosen sex. It can
 * then change the case or spacing and append a number. ConfigManager counts set how many indices
 * each term group offers. The bot flag changes only which template group is used; the word pools
 * are the same either way.
 */
using IdleEngine.Modules;
using I2.Loc;
using UnityEngine;

public class RandomNameGenerator : Singleton<RandomNameGenerator>
{
	const string FORMAT_TERM_PREFIX = "Config/RandomNames/Format/";
    const string BOT_FORMAT_TERM_PREFIX = "Config/RandomBotNames/Format/";
	const string NAME_TERM = "Config/RandomNames/{0}/{1}/{2}";

	const string SIG_MOVE_TERM = "Config/RandomSigMoves/{0}";

	const string MALE = "male";
	const string FEMALE = "female";

	const string ADJECTIVE_CATEGORY = "adjective";
	const string NOUN_CATEGORY = "noun";
	const string NAME_CATEGORY = "name";

	const string ADJECTIVE_REPLACE_TARGET = "{[ADJECTIVE]}";
	const string NOUN_REPLACE_TARGET = "{[NOUN]}";
	const string NAME_REPLACE_TARGET = "{[NAME]}";

	public RandomNameGenerator ()
	{
	}

	public string GetRandomName(bool male, bool bot = false, bool applyRandomFormat = false){

		int formatCount = bot ? Singleton<ConfigManager>.instance.RandomBotNameFormatCount : Singleton<ConfigManager>.instance.RandomNameFormatCount;
		// Random.Range with ints excludes the upper bound. With a count of 3, for example, the
		// keys run from .../Format/0 to .../Format/2.
		string formatName = (bot ? BOT_FORMAT_TERM_PREFIX : FORMAT_TERM_PREFIX) + Random.Range(0, formatCount);
		string format = LocalizationManager.GetTermTranslation(formatName);

		string sex = male ? MALE : FEMALE;

		int adjCount = Singleton<ConfigManager>.instance.RandomNameAdjectiveCount;
		string termName = string.Format(NAME_TERM, ADJECTIVE_CATEGORY, sex, Random.Range(0, adjCount));
		string adjective = LocalizationManager.GetTermTranslation (termName);

		// Replace substitutes every occurrence of the placeholder. A template without the
		// placeholder passes through unchanged.
		format = format.Replace (ADJECTIVE_REPLACE_TARGET, adjective);

		int nounCount = Singleton<ConfigManager>.instance.RandomNameNounCount;
		termName = string.Format(NAME_TERM, NOUN_CATEGORY, sex, Random.Range(0, nounCount));
		string noun = LocalizationManager.GetTermTranslation (termName);

		format = format.Replace (NOUN_REPLACE_TARGET, noun);

		int nameCount = Singleton<ConfigManager>.instance.RandomNameNameCount;
		termName = string.Format(NAME_TERM, NAME_CATEGORY, sex, Random.Range(0, nameCount));
		string name = LocalizationManager.GetTermTranslation (termName);

		format = format.Replace (NAME_REPLACE_TARGET, name);

		if (applyRandomFormat) {
			// One roll splits into four equal bands. Below 0.25 the name becomes upper case, below
			// 0.5 lower case, and below 0.75 its spaces are removed. From 0.75 to 1 the name is
			// left as it is.
			float randomFormatValue = Random.value;

			if (randomFormatValue < 0.25f) {

				format = format.ToUpper ();

			} else if (randomFormatValue < 0.5f) {

				format = format.ToLower ();

			} else if (randomFormatValue < 0.75f) {

				format = format.Replace (" ", string.Empty);

			}

			// A separate roll gives a 15% chance to append a number from 1 to 249, since the upper
			// bound is exclusive.
			if (Random.value < 0.15f) {
				format += Random.Range (1, 250);
			}
		}

		return format;
	}

	public string GetRandomSigMoveName(){

		int sigMoveCount = Singleton<ConfigManager>.instance.RandomSigMoveCount;
		// The index runs from 0 to sigMoveCount-1.
		string termName = string.Format(SIG_MOVE_TERM, Random.Range(0, sigMoveCount));
		string sigMove = LocalizationManager.GetTermTranslation (termName);

		return sigMove;
	}
}
