/*
 * Gives names to numeric codes from HashLib and Constants, so entity types, publish process steps
 * and the loading-screen task share the same values. It also holds single-member enums for a
 * project property, a document section, a reference table and a custom API.
 */
namespace Veltebex.AddIn.Utils
{
    public static class MMPPublish
    {
        /// <summary>
        /// Has the same value as LocalEntityType.Assignment, since both are set from
        /// HashLib.ASSIGNMENT_TYPE.
        /// </summary>
        public const int RESOURCE_ASSIGNMENT = HashLib.ASSIGNMENT_TYPE;
    }

    public enum LocalEntityType
    {
        Task = HashLib.TASK_TYPE,
        Assignment = HashLib.ASSIGNMENT_TYPE,
        TaskDependency = HashLib.DEPENDENCY_TYPE
    }

    public enum ProcessTaskEnumerator
    {
        PublishTasksDeltas = Constants.PublishService_TaskDeltaProcessId,
        PublishResourcesDeltas = Constants.PublishService_AssignmentDeltaProcessId,
        PublishTasksDependenciesDeltas = Constants.PublishService_DependencyDeltaProcessId
    }

    public enum LoadingScreenTask
    {
        PublishMPP = Constants.PublishService_UploadFile
    }

    public enum MSProjectProperties
    {
        ConnectedProjectId
    }

    public enum DocumentSectionType
    {
        MPP
    }

    public enum ReferenceType
    {
        sensei_project
    }

    public enum CustomAPIs
    {
        sensei_createdocument
    }
}
