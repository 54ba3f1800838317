using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;

namespace Veltebex.AddIn.Utils
{
    /// <summary>
    /// Contains utility methods for hashed values for items, for tasks, assignments and dependencies.
    /// </summary>
    public class HashLib
    {
        //the different type
        public const int TASK_TYPE = 0;
        public const int ASSIGNMENT_TYPE = 1;
        public const int DEPENDENCY_TYPE = 2;

        public static IEnumerable<string> TrackedTaskAttributes = new string[]
       {
                "sensei_name", "sensei_duedate", "sensei_taskstart", "sensei_taskfinish",
                "sensei_duration", "sensei_effort", "sensei_effortcompleted", "sensei_tasktype",
                "sensei_milestone", "sensei_scheduletype", "sensei_percentcomplete",
                "sensei_index", "sensei_notes"
       };

        public static IEnumerable<string> TrackedAssignmentAttributes = new string[]
        {
                "sensei_task", "sensei_resource", "sensei_externalassignmentid", "sensei_unit"
        };

        public static IEnumerable<string> TrackedDependencyAttributes = new string[]
       {
                "sensei_taskdependency", "sensei_task", "sensei_offset", "sensei_name"
       };

        /// <summary>
        /// Method that will hash the values of the entity. By getting all the standard fields from the entity, iterating through all
        /// the fields and getting the hashcode from the field and append them to one another.
        /// </summary>
        /// <param name="entity"></param> The entity that we are hashing.
        /// <param name="type"></param> The type of the object. Will select fields that we need to traverse, depending on the object type.
        /// <param name="allFields"></param> All the fields of the object.
        /// <returns></returns>
        public static string Hash(Entity entity, int type, string[] allFields = null)
        {
            // Base64 of the concatenated 4-byte hash codes. For example, three present values give
            // 12 bytes, which encode to 16 characters.
            return Convert.ToBase64String(HashCode(entity, type, allFields));
        }

        /// <summary>
        /// Method that will hash the values of the entity. By getting all the standard fields from the entity, iterating through all
        /// the fields and getting the hashcode from the field and append them to one another.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="type"></param>
        /// <param name="allFields"></param>
        /// <returns></returns>
        public static byte[] HashCode(Entity entity, int type, string[] allFields)
        {
            // Each non-null value adds the 4 bytes of its GetHashCode, in attribute order. Missing
            // attributes and null values add nothing, so an absent field and a null one produce
            // the same result. An entity with none of the fields yields zero bytes.
            return GetAllSimpleProperties(entity, type, allFields)
                   .Where(p => p != null)
                   .Select(p => BitConverter.GetBytes(p.GetHashCode()).AsEnumerable())
                   .Aggregate(Enumerable.Empty<byte>(), (ag, next) => ag.Concat(next)).ToArray();
        }

        /// <summary>
        /// Method that will get only return all the simple (i.e properties that are not class/object) 
        /// properties that are in the object.
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private static IEnumerable<object> GetAllSimpleProperties(Entity entity, int type, string[] allFields)
        {
            // Iteration follows the order of the tracked arrays, so reordering or inserting names
            // changes every stored hash.
            IEnumerable<string> switchedAttributes = SwitchOnType(type, allFields);

            foreach (string attribute in switchedAttributes)
            {
                if (entity.Contains(attribute))
                {
                    yield return entity[attribute];
                }
            }
        }

        /// <summary>
        /// Based on the type passed in, will change the fields that are going to be iterated through
        /// to get the hash codes. 
        /// 0 = Task
        /// 1 = Asisgnment,
        /// 2 = Dependency
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static IEnumerable<string> SwitchOnType(int type, string[] allFields)
        {
            // Any type other than 1 or 2 falls back to the task list, and in that case allFields
            // is ignored.
            switch (type)
            {
                case TASK_TYPE:
                    // Union drops duplicates, so a field in allFields that is already tracked is
                    // hashed only once. Extra fields apply to tasks only.
                    return TrackedTaskAttributes.Union(allFields ?? Enumerable.Empty<string>());
                case ASSIGNMENT_TYPE:
                    return TrackedAssignmentAttributes;
                case DEPENDENCY_TYPE:
                    return TrackedDependencyAttributes;
                default:
                    return TrackedTaskAttributes;
            }
        }         
    }
}
