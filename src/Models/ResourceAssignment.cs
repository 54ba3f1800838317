/*
 * Logical names of the sensei_resourceassignment entity, with resource, task and unit attributes,
 * plus external ids, field lock, origin-of-change and hash.
 */
namespace Veltebex.AddIn.Models
{
    public class ResourceAssignment
    {
		public const string EntityAlias = "ResourceAssignment";

		public const string InternalName = "sensei_resourceassignment";
		public const string Id = "sensei_resourceassignmentid";
		public const string Name = "sensei_name";
		public const string ExternalAssignmentID = "sensei_externalassignmentid";
		public const string ExternalProjectID = "sensei_externalprojectid";
		public const string ExternalResourceID = "sensei_externalresourceid";
		public const string ExternalTaskID = "sensei_externaltaskid";
		public const string FieldLock = "sensei_fieldlock";
		public const string IsExternal = "sensei_isexternal";
		public const string OriginOfChange = "sensei_originofchange";
		public const string Resource = "sensei_resource";
		public const string Task = "sensei_task";
		/// <summary>
		/// sensei_unit is also the attribute that the default field mapping pairs with "Resource
		/// Units".
		/// </summary>
		public const string Units = "sensei_unit";
		public const string Hash = "sensei_hash";
    }
}
