/*
 * Logical names of the solution entity with its unique name, version and organization attributes,
 * plus an alias.
 */
namespace Veltebex.AddIn.Models
{
	public class Solution
	{
		public const string EntityAlias = "Solution";

		public const string InternalName = "solution";
		public const string Id = "solutionid";
		public const string UniqueName = "uniquename";
		public const string Version = "version";
		public const string Organization = "organizationid";
	}
}
