using System.Collections.Generic;

/// <summary>
/// A set of phrases stored by character; Matches tells whether a string is one of them, ignoring
/// case.
/// </summary>
public class Trie
{
    private class Node
    {
        public Dictionary<char, Node> children = new Dictionary<char, Node>();
        public bool isPhrase;
    }

    private readonly Node _root = new Node();

    public void AddPhrase(string phrase)
    {
        Node node = _root;
        foreach (char c in phrase.Trim().ToLowerInvariant())
        {
            Node next;
            if (!node.children.TryGetValue(c, out next))
            {
                next = new Node();
                node.children[c] = next;
            }
            node = next;
        }
        node.isPhrase = true;
    }

    public bool Matches(string phrase)
    {
        Node node = _root;
        foreach (char c in phrase.ToLowerInvariant())
        {
            if (!node.children.TryGetValue(c, out node))
            {
                return false;
            }
        }
        return node.isPhrase;
    }
}
