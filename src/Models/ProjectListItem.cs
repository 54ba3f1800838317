/*
 * Holds a project id, an enabled flag, and an external system's name and id.
 */
namespace Veltebex.AddIn.Models
{
	public class ProjectListItem
	{
		public System.Guid ProjectId { get; set; }
		public bool Enabled { get; set; }
		public string ExternalSystemName { get; set; }
		public System.Guid ExternalSystemId { get; set; }
	}
}
