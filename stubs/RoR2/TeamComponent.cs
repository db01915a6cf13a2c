// Stand-in for the game's RoR2.TeamComponent: the team an object is on, and the live members of each team.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public class TeamComponent : MonoBehaviour
    {
        private static readonly List<TeamComponent>[] members = NewLists();
        private static readonly ReadOnlyCollection<TeamComponent>[] readOnlyMembers = NewViews();
        private static readonly ReadOnlyCollection<TeamComponent> noMembers = new ReadOnlyCollection<TeamComponent>(new List<TeamComponent>());

        private TeamIndex team = TeamIndex.None;
        private bool listed;
        private CharacterBody bodyCache;

        public CharacterBody body => bodyCache ? bodyCache : (bodyCache = GetComponent<CharacterBody>());

        public TeamIndex teamIndex
        {
            get => team;
            // Changing team only moves the component between the static lists here, unlike the
            // game, whose TeamComponent also raises its global join and leave team events.
            set
            {
                if (team == value) return;
                Unlist();
                team = value;
                if (isActiveAndEnabled) List();
            }
        }

        public static ReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex teamIndex) =>
            teamIndex >= 0 && teamIndex < TeamIndex.Count ? readOnlyMembers[(int)teamIndex] : noMembers;

        private void OnEnable() => List();
        private void OnDisable() => Unlist();

        private void List()
        {
            if (listed || team < 0 || team >= TeamIndex.Count) return;
            members[(int)team].Add(this);
            listed = true;
        }

        private void Unlist()
        {
            if (!listed) return;
            members[(int)team].Remove(this);
            listed = false;
        }

        private static List<TeamComponent>[] NewLists()
        {
            var lists = new List<TeamComponent>[(int)TeamIndex.Count];
            for (int i = 0; i < lists.Length; i++) lists[i] = new List<TeamComponent>();
            return lists;
        }

        private static ReadOnlyCollection<TeamComponent>[] NewViews()
        {
            var views = new ReadOnlyCollection<TeamComponent>[(int)TeamIndex.Count];
            for (int i = 0; i < views.Length; i++) views[i] = new ReadOnlyCollection<TeamComponent>(members[i]);
            return views;
        }
    }
}
