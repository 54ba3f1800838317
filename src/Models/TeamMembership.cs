using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace Veltebex.AddIn.Models
{
    /// <summary>
    /// Logical names of the teammembership intersect table, which links system users to teams.
    /// Unlike most models here, it defines no EntityAlias.
    /// </summary>
    public class TeamMembership
    {
        /// <summary>
        /// The Entity namespace
        /// </summary>
        public const string InternalName = "teammembership";

        /// <summary>
        /// The Id field namespace
        /// </summary>
        public const string Id = "teammembershipid";

        /// <summary>
        /// The systemuser field namespace
        /// </summary>
        public const string SystemUser = "systemuserid";

        /// <summary>
        /// The Team field namespace
        /// </summary>
        public const string Team = "teamid";

    }
}
