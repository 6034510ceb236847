/*
 * Resolves a portal's info in the project by Guid. When nothing matches and
 * LookInCopiedPortalLookup is true, it looks the Guid up in the project's copied-portal map and
 * retries with the original Guid it maps to. The result is null when both lookups fail.
 */
using System;
using System.Linq;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Queries
{
    public class PortalInfoQuery : Query<PortalInfoViewModel>
    {
        public PortalInfoQuery()
        {
            // The copied-portal fallback is on by default. A caller must clear it to match only
            // direct Guids.
            this.LookInCopiedPortalLookup = true;
        }
        public Guid Guid { get; set; }
        public ProjectViewModel Project { get; set; }

        public bool LookInCopiedPortalLookup { get; set; }

        public override void Execute()
        {
            var portal = GetPortalInfo(Guid);

            if (portal == null && LookInCopiedPortalLookup)
            {
                portal = TryGetCopiedPortal();
            }

            this.Result = portal;

        }

        private PortalInfoViewModel TryGetCopiedPortal()
        {
            if(Project.CopiedPortalGuidLookup.TryGetValue(Guid, out Guid original))
            {
                return GetPortalInfo(original);
            }
            return null;
        }

        private PortalInfoViewModel GetPortalInfo(Guid guid)
        {
            // SingleOrDefault gives null when no portal matches and throws when two portals share
            // a Guid.
            return Project.Portals.SingleOrDefault(x => x.Guid == guid);
        }
    }
}
