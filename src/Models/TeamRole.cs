using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace Veltebex.AddIn.Models
{
    /// <summary>
    /// Logical names of the teamroles intersect table, which links teams to security roles. The
    /// table name is plural, but the id column name is singular.
    /// </summary>
    public class TeamRole
    {
        /// <summary>
        /// The Entity alias prefix when linking to other entities and no table alias exists.
        /// </summary>
        public const string EntityAlias = "TeamRole";
        /// <summary>
        /// The Entity namespace
        /// </summary>
        public const string InternalName = "teamroles";

        /// <summary>
        /// The id field namespace
        /// </summary>
        public const string Id = "teamroleid";

        /// <summary>
        /// The Role field namespace
        /// </summary>
        public const string Role = "roleid";

        /// <summary>
        /// The Team field namespace
        /// </summary>
        public const string Team = "teamid";

    }
}
