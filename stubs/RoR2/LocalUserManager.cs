// Stand-in for the game's LocalUserManager: the players signed in on this machine.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RoR2
{
    public static class LocalUserManager
    {
        private static readonly List<LocalUser> localUsersList = new List<LocalUser>();

        public static readonly ReadOnlyCollection<LocalUser> readOnlyLocalUsersList = localUsersList.AsReadOnly();

        /// <summary>Stand-in entry (the game adds a user when a player signs in).</summary>
        public static void AddUser(LocalUser user)
        {
            if (user != null && !localUsersList.Contains(user)) localUsersList.Add(user);
        }

        /// <summary>Stand-in entry (the game removes a user when a player signs out).</summary>
        public static void RemoveUser(LocalUser user) => localUsersList.Remove(user);

        public static LocalUser GetFirstLocalUser() => localUsersList.Count > 0 ? localUsersList[0] : null;
    }
}
