/*
 * Loads resources into ListViewItems in two ways. Global ones load asynchronously, with a
 * string-keyed map to Dataverse entities. Local ones load synchronously from the active project,
 * as BookableResourceLocal values.
 */
using Veltebex.AddIn.Models;
using Microsoft.Office.Interop.MSProject;
using Microsoft.Xrm.Sdk;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Veltebex.AddIn.Interfaces
{
    public interface IDataAccessService
    {
        Task<(List<ListViewItem> items, Dictionary<string, Entity> resourceMap)> GetGlobalResourcesAsync(ListView list);
        (List<ListViewItem> items, Dictionary<string, BookableResourceLocal> localResources) GetLocalResources(ListView list, Project ActiveProject);
    }
}
