using System;
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;

namespace FENRELIX
{
    /// <summary>
    /// A map thing that makes one group stand in for others: its first group is the stand-in and
    /// its other groups are the ones scripts reach through it (see GroupManager.GetImposterGroup).
    /// </summary>
    public class Imposter
    {
        public const string IMPOSTER_NAME = "Imposter";

        private readonly string m_groupName;

        public List<string> Groups { get; private set; }

        public Imposter(MapThing thing)
        {
            m_groupName = thing.getFirstGroupName();
            Groups = new List<string>();
            for (int i = 1; i < thing.GroupNames.Count; i++) Groups.Add(thing.GroupNames[i]);
        }

        public static bool IsImposter(MapThing thing)
        {
            return thing != null && thing.Name != null && thing.Name.StartsWith(IMPOSTER_NAME, StringComparison.OrdinalIgnoreCase);
        }

        public string GetGroupName()
        {
            return m_groupName;
        }
    }
}
