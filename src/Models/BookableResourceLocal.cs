/*
 * Extends the bookable resource model with a remote id, a hash value and an add, remove or replace
 * action, and supports cloning. ClearHash parses UniqueId as an integer, looks up that resource in
 * the active MS Project project and blanks its Text29 field.
 */
using MSProject = Microsoft.Office.Interop.MSProject;

namespace Veltebex.AddIn.Models
{
    public class BookableResourceLocal : BookableResource, System.ICloneable
    {
        public enum BuildTeamAction
        {
            Add,
            Remove,
            Replace
        }

        public string RemoteId { get; set; }
        public BuildTeamAction Action { get; set; }
        public string HashValue { get; set; }

        public BookableResourceLocal(string Id, string Name, BookableResourceTypes ResourceType, string PrimaryRole, bool ResourceState, string remoteId,  string hashValue, BuildTeamAction action = BuildTeamAction.Add) : base(Id, Name, ResourceType, PrimaryRole, ResourceState)
        {
            this.RemoteId = remoteId;
            this.Action = action;
            HashValue = hashValue;
        }

        /// <summary>
        /// Does nothing when UniqueId is not an integer, and never changes HashValue on this
        /// object.
        /// </summary>
        public void ClearHash()
        {
            //Get the resource and set the text
            if (int.TryParse(UniqueId, out var parsedID))
            {
                //Hydrate MSProject Resource 
                MSProject.Resource resource = Globals.VeltebexAddIn.Application.ActiveProject.Resources.get_UniqueID(parsedID);
                if (resource != null)
                    resource.Text29 = string.Empty;
            }
        }
        /// <summary>
        /// Passes State for both Enabled and State, so the clone's Enabled equals the source's
        /// State.
        /// </summary>
        public object Clone()
        {
            return new BookableResourceLocal(this.UniqueId, this.BookableResourceName, this.Type, this.Role, this.State, this.RemoteId, this.HashValue, this.Action);
        }
    }
}
