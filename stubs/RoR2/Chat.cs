// Stand-in for the game's Chat: the chat log that messages are added to (showing them is not rebuilt).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RoR2
{
    public static class Chat
    {
        private static readonly List<string> log = new List<string>();

        public static readonly ReadOnlyCollection<string> readOnlyLog = log.AsReadOnly();

        public static void AddMessage(string message) => log.Add(message);
    }
}
