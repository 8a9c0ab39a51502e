// A plain stand-in for the outside translation service behind main.asmx's emGetTranslation_AutoDetectLanguage: it detects a text's language from its common words and translates nothing.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObviLin.Server
{
    public partial class MainService
    {
        // Common words of the languages told apart; the first wins a tie.
        private static readonly Dictionary<string, string[]> languageWords = new()
        {
            ["English"] = new[] { "the", "and", "to", "of", "with", "for", "a", "in", "at" },
            ["French"] = new[] { "le", "la", "les", "et", "de", "des", "avec", "pour", "un", "une", "au" },
            ["Spanish"] = new[] { "el", "los", "las", "y", "con", "para", "del", "una", "por" },
            ["German"] = new[] { "der", "die", "das", "und", "mit", "für", "ein", "eine", "zum" },
        };

        /// <summary>
        /// Each text sent, untranslated, marked with the language most of whose common words it
        /// holds: "[French] Une nuit au château".
        /// </summary>
        public List<string> emGetTranslation_AutoDetectLanguage(string Token, List<string> Text)
        {
            store.UserByToken(Token);
            return Text.Select(t =>
            {
                var words = Regex.Split(t.ToLowerInvariant(), @"\W+");
                return "[" + languageWords.OrderByDescending(l => words.Count(l.Value.Contains)).First().Key + "] " + t;
            }).ToList();
        }
    }
}
