/*
 * Logical names of the systemuser entity and its attributes. Username maps to domainname and
 * PrimaryEmail maps to internalemailaddress, so these constant names differ from the attribute
 * names.
 */
namespace Veltebex.AddIn.Models
{
	public class SystemUser
	{
		public const string EntityAlias = "User";

		public const string InternalName = "systemuser";
		public const string Id = "systemuserid";
        public const string FirstName = "firstname";
        public const string LastName = "lastname";
        public const string FullName = "fullname";
        public const string Username = "domainname";
        public const string PrimaryEmail= "internalemailaddress";
        public const string AzureADObjectId= "azureactivedirectoryobjectid";
    }
}
