/*
 * Defines the cloud choices, each carrying its service endpoint in a Description attribute, plus
 * task operation kinds and tree-view groupings.
 */
using System.ComponentModel;
using System.Security.Authentication;

namespace Veltebex.AddIn.Models
{
    /// <summary>
    /// Commercial has value 0, so a default Cloud field selects it.
    /// </summary>
    public enum Cloud
    {
        [Description("https://globaldisco.crm.dynamics.com")]
        Commercial,
        [Description("https://globaldisco.crm9.dynamics.com")]
        GCC,
        [Description("https://globaldisco.crm.microsoftdynamics.us")]
        USG,
        [Description("https://globaldisco.crm.appsplatform.us")]
        DOD,
        [Description("https://globaldisco.crm.dynamics.cn")]
        CHINA
    }

    public enum ProcessTaskOperation
    {
        Add,
        Update,
        Delete
    }

    public enum TreeViewOption
    {
        AllPeriods,
        Period,
        Resource
    }
}
