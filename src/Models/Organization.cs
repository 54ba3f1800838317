/*
 * Logical names of the organization entity, including its name and base currency attributes.
 */
namespace Veltebex.AddIn.Models
{
	public class Organization
	{
		public const string InternalName = "organization";
		public const string Name = "name";
		public const string Id = "organizationid";
		public const string Currency = "basecurrencyid";
	}
}
