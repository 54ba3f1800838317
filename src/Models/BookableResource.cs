/*
 * Holds the logical names of the sensei_bookableresource entity and its attributes. It also holds
 * a small in-memory resource model and static helpers for filtering entity collections and
 * cleaning resource names. Name cleaning removes square brackets and commas, then caps the length
 * at MaxLength through Utilities.ApplyCharacterLimit. The cleaning works either on a raw string or
 * in place on an Xrm Entity's name attribute.
 */
using Microsoft.Xrm.Sdk;
using System;
using Veltebex.AddIn.Utils;
using Microsoft.Xrm.Sdk.Messages;
using System.Linq;

namespace Veltebex.AddIn.Models
{
    public class BookableResource
    {
        public static int MaxLength = 255;

        public const string InternalName = "sensei_bookableresource";
        public const string Id = "sensei_bookableresourceid";
        public const string Name = "sensei_name";
        public const string Cost = "sensei_cost";
        public const string Sell = "sensei_sellrate";
        public const string DefaultCostCategory = "sensei_defaultcostcategory";
        public const string StartDate = "sensei_startdate";
        public const string EndDate = "sensei_enddate";
        public const string EnterpriseCalendar = "sensei_enterprisecalendar";
        public const string ExternalResourceID = "sensei_externalresourceid";
        public const string ExternalSystem = "sensei_externalsystem";
        public const string FieldLock = "sensei_fieldlock";
        public const string LineManager = "sensei_linemanager";
        public const string User = "sensei_user";
        public const string ResourceType = "sensei_resourcetype";
        public const string PrimaryRole = "sensei_primaryrole";
        public const string Email = "user_email";
        public const string Status = "statecode";
        /// <summary>
        /// Keeps an entity only when it has a resource type attribute and that option value differs
        /// from External. An entity with no resource type is dropped.
        /// </summary>
        public static Func<Entity, bool> externalBookableResourceTypeFilter = (resource) =>
            resource.Contains(ResourceType) && !(((OptionSetValue)resource.Attributes[ResourceType]).Value == (int)BookableResourceTypes.External);

        public string UniqueId { get; set; }
        public string BookableResourceName { get; set; }
        public BookableResourceTypes Type { get; set; }
        public string Role { get; set; }
        public bool Enabled { get; set; }
        public bool State { get; set; }

        /// <summary>
        /// Returns a new collection holding the same entity objects that pass the predicate, in
        /// their original order. The input is left untouched, and only the Entities list of the
        /// result is filled.
        /// </summary>
        public static EntityCollection FilterEntityCollection(EntityCollection entityCollection, Func<Entity, bool> predicate)
        {
            var result = new EntityCollection();
            foreach (var entity in entityCollection.Entities)
            {
                if (predicate(entity))
                {
                    result.Entities.Add(entity);
                }
            }
            return result;
        }

        public enum BookableResourceStatuses
        {
            Active,
            Inactive
        }
        /// <summary>
        /// These values are cast to int and compared with OptionSetValue.Value in the filter above,
        /// so they must equal the option values of the resource type attribute.
        /// </summary>
        public enum BookableResourceTypes
        {
            Generic = 955000000,
            Named = 955000001,
            External = 955000002
        }

        /// <summary>
        /// Returns the entity unchanged when it is null or has no string name. Otherwise it writes
        /// the cleaned name back only if cleaning changed it. Example: "Lee, [A]" (8 characters)
        /// becomes "Lee A" (5 characters) and is stored. A cleaned name longer than MaxLength (255
        /// unless reassigned) goes through ApplyCharacterLimit instead.
        /// </summary>
        public static Entity ApplyBookableResourceNameLimit(Entity ent)
		{
			if(ent == null || ent.GetAttributeValue<string>(Name) == null)
			{
				return ent;
			}
			else
			{
				var name = FilterInvalidCharacters(ent[Name].ToString());
				if (ent.Contains(Name) && name.Length > MaxLength)
				{
					ent[Name] = Utilities.ApplyCharacterLimit(name, MaxLength);
				}
				else if (name.Length < ent[Name].ToString().Length)
				{
					ent[Name] = name;
				}
				return ent;
			}
		}

		private static string FilterInvalidCharacters(string  bookableResourceName)
		{
			return bookableResourceName.Replace("[", "").Replace("]", "").Replace(",", "");
		}

        public static string GetValidBookableResourceName(string bookableResourceName)
        {
            return Utilities.ApplyCharacterLimit(FilterInvalidCharacters(bookableResourceName), MaxLength);
        }

        /// <summary>
        /// The parameters Id, Name, ResourceType and PrimaryRole shadow the constants of the same
        /// names, so inside here they mean the arguments. ResourceState feeds both Enabled and
        /// State.
        /// </summary>
        public BookableResource(string Id, string Name, BookableResourceTypes ResourceType, string PrimaryRole, bool ResourceState)
        {
            UniqueId = Id;
            BookableResourceName = Name;
            Type = ResourceType;
            this.Role = PrimaryRole;
            Enabled = ResourceState;
            State = ResourceState;
        }

    }
}
