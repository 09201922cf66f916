using I2.Loc;

namespace IdleEngine.Models
{
    /// <summary>
    /// A challenger from the encounters sheet: a teammate who is the boss of EncounterStage, called
    /// out at CalloutStage. Its lines are the terms Config/Encounters/{NarrativeType}/{OpponentId}.
    /// </summary>
    public class Encounter
    {
        private const string TEXT_TERM_PREFIX = "Config/Encounters/";

        public enum NarrativeType
        {
            Callout,
            Encounter,
            Win,
            Loss,
            Prestige
        }

        public string OpponentId { get; protected set; }
        public int EncounterStage { get; protected set; }
        public int CalloutStage { get; protected set; }

        /// <summary>
        /// Beaten in an earlier run (before a prestige): no shards this time.
        /// </summary>
        public bool IsRepeat { get; set; }

        public Encounter(string opponentId, int encounterStage, int calloutStage)
        {
            OpponentId = opponentId;
            EncounterStage = encounterStage;
            CalloutStage = calloutStage;
        }

        public string Key
        {
            get { return OpponentId + "@" + EncounterStage; }
        }

        public string GetText(NarrativeType type)
        {
            return LocalizationManager.GetTermTranslation(TEXT_TERM_PREFIX + type + "/" + OpponentId) ?? string.Empty;
        }
    }
}
