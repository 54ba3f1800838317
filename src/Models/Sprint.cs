/*
 * Logical names of the sensei_sprint entity with its name, description, project, start and finish
 * attributes. Tasks carry a sensei_sprint attribute too, through ProjectTask.Sprint.
 */
namespace Veltebex.AddIn.Models
{
    public class Sprint
    {
        public const string EntityAlias = "Sprint";

        public const string InternalName = "sensei_sprint";
        public const string Id = "sensei_sprintid";
        public const string Name = "sensei_name";
        public const string Description = "sensei_description";
        public const string Project = "sensei_project";
        public const string Start = "sensei_start";
        public const string Finish = "sensei_finish";
    }
}
