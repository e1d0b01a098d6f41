using System;
using System.Collections.Generic;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Channel 9 messages that the controller sends back as the echo of a change this plug-in made
    /// itself. Each entry is consumed by the first message that matches it, so the change is not
    /// applied a second time. At most the given number of entries is kept; the oldest goes first.
    /// </summary>
    public class Msg9IgnoreList
    {
        /// <summary>
        /// Object types as they follow the message header (%[ROBOT]KG:...).
        /// </summary>
        public enum ObjectType
        {
            KG,
        }

        private readonly int _capacity;
        private readonly LinkedList<string> _messages = new LinkedList<string>();

        public Msg9IgnoreList(int capacity)
        {
            _capacity = capacity;
        }

        public void Clear()
        {
            lock (_messages)
            {
                _messages.Clear();
            }
        }

        /// <summary>
        /// Expects the echo before the expression runs (it may arrive while the expression still
        /// runs); a false result takes the entry out again. Returns the expression's result.
        /// </summary>
        public bool PushIf(Func<bool> expression, string message)
        {
            LinkedListNode<string> node;
            lock (_messages)
            {
                node = _messages.AddLast(message);
                while (_messages.Count > _capacity)
                {
                    _messages.RemoveFirst();
                }
            }
            bool result = expression();
            if (!result)
            {
                lock (_messages)
                {
                    if (node.List == _messages)
                    {
                        _messages.Remove(node);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// True (and the entry is removed) when the message is an expected echo: equal to an entry
        /// or an entry followed by more comma-separated values.
        /// </summary>
        public bool MatchAndRemove(string message)
        {
            if (message == null)
            {
                return false;
            }
            string text = message.TrimEnd('\x14', '\r', '\n');
            lock (_messages)
            {
                for (LinkedListNode<string> node = _messages.First; node != null; node = node.Next)
                {
                    string entry = node.Value;
                    if (text.StartsWith(entry, StringComparison.Ordinal)
                        && (text.Length == entry.Length || text[entry.Length] == ','))
                    {
                        _messages.Remove(node);
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
