namespace Veltebex.AddIn.Models
{
    /// <summary>
    /// Attribute names for sensei_taskdependency records.
    /// </summary>
    public class TaskDependency
    {
        public const string EntityAlias = "TaskDependency";

        public const string InternalName = "sensei_taskdependency";
        public const string Id = "sensei_taskdependencyid";
        public const string Name = "sensei_name";
        public const string FieldLock = "sensei_fieldlock";
        public const string Offset = "sensei_offset";
        public const string OriginOfChange = "sensei_originofchange";
        public const string Task = "sensei_task";          //The Successor Task (e.g. Floors can not start until walls are completed)
        /// <summary>
        /// This attribute has the same name as the entity in InternalName.
        /// </summary>
        public const string Dependency = "sensei_taskdependency"; //The Predecessor Task (e.g. Walls have to be completed before floors can start)
        public const string Type = "sensei_type";
        public const string Hash = "sensei_hash";

    }
}
