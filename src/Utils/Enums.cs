/*
 * Plain enums for client kinds, request kinds, error sources, match results, close actions, custom
 * field targets and timesheet changes, each numbered from 0 in declaration order.
 */
namespace Veltebex.AddIn.Utils
{
    public enum ClientApplicationType
    {
        Discovery,
        Dataverse,
        Graph
    }

    public enum DataverseRequestType
    {
        Create,
        Update,
        Delete,
        NoOp
    }

    public enum ErrorType
    {
        Task,
        Resource
    }

    public enum MatchField
    {
        /// <summary>
        /// None is 0, so an unset MatchField defaults to None.
        /// </summary>
        None,
        Name,
        Email, 
    }

    public enum MatchType
    {
        PreviousMatch,
        NoMatch,
        FuzzyMatch,
        Match,
    }

    public enum CloseAction
    {
        None,
        Save,
        Cancel,
        Continue
    }

    public enum CustomFieldType
    {
        Task,
        Project,
        Resource
    }

    public enum TimesheetDelta
    {
        NoChange,
        Increase,
        Decrease
    }
}
