// Stand-in for MarkovDemo (a Markov chain sample library, not served on NuGet): only the members
// the program calls. A first-order word chain from a start mark to an end mark, walked at random.
using System;
using System.Collections.Generic;

namespace MarkovDemo
{
    public class MarkovDictionary
    {
        private const string StartMark = "\u0002";
        private const string EndMark = "\u0003";
        private static readonly Random random = new Random();
        private readonly Dictionary<string, List<string>> chain = new Dictionary<string, List<string>>();

        public void AddSentence(string[] words)
        {
            string previous = StartMark;
            foreach (string word in words)
            {
                Follow(previous).Add(word);
                previous = word;
            }
            Follow(previous).Add(EndMark);
        }

        public IList<string> BuildSentence()
        {
            var sentence = new List<string>();
            string word = StartMark;
            while (true)
            {
                List<string> nexts = Follow(word);
                word = nexts.Count == 0 ? EndMark : nexts[random.Next(nexts.Count)];
                if (word == EndMark)
                    return sentence;
                sentence.Add(word);
            }
        }

        private List<string> Follow(string word)
        {
            List<string> nexts;
            if (!chain.TryGetValue(word, out nexts))
                chain[word] = nexts = new List<string>();
            return nexts;
        }
    }
}
