using System;
using System.IO;

namespace IdleEngine.Modules
{
    public class ProfanityManager : Singleton<ProfanityManager>
    {
        Trie _trie;
        
        protected override void Awake()
        {
            base.Awake();
            _trie = new Trie();

            // One swear phrase per line; blank lines are added as phrases too.
            string profanity = BackendManager.instance.GetLatestVersionOfConfigFile("swears");
            using (StringReader reader = new StringReader(profanity))
            {
                string swearPhrase;
                while ((swearPhrase = reader.ReadLine()) != null)
                {
                    _trie.AddPhrase(swearPhrase);
                }
            }   
        }

        public bool ContainsProfanity(string phrase)
        {
            
            // To beat the trie, we start at the beginning of the phrase and work our way forward on a word basis. We loop through searching with the longest length substring first.
            for (int wordStart = 0; wordStart < phrase.Length && wordStart != -1; wordStart = GetNextWordBoundary(phrase, wordStart))
            {
                // Ends move back to each earlier space, so every word-aligned substring from this
                // start is tried, longest first; the space itself is excluded.
                for (int wordEnd = phrase.Length; wordEnd > wordStart; wordEnd = GetPrevWordBoundary(phrase, wordEnd))
                {
                    string substring = phrase.Substring(wordStart, wordEnd-wordStart);
                    if (_trie.Matches(substring))
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }

        private int GetNextWordBoundary(string s, int start)
        {
            // Searching from start also steps past a space sitting at start; -1 when no space remains ends
            // the outer loop.
            int boundary = s.IndexOf(' ', start);
            if (boundary == -1)
            {
                return -1;
            } else
            {
                return boundary + 1;
            }
        }

        private int GetPrevWordBoundary(string s, int start)
        {
            // Searching from start-1 excludes the current end; -1 is never greater than wordStart,
            // which ends the inner loop.
            return s.LastIndexOf(' ', start-1);
        }
    }
}
