using Veltebex.AddIn.Utils;
using Microsoft.Office.Interop.MSProject;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.WebServiceClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Veltebex.AddIn.Models
{
    /// <summary>
    /// Represents the enterprise calendar associated with resources and tasks
    /// </summary>
    public class EnterpriseCalendar
    {
        #region Platform

        /// <summary>
        /// The Entity alias prefix when linking to other entities and no table alias exists.
        /// </summary>
        public const string EntityAlias = "EnterpriseCalendar";
        /// <summary>
        /// The ProjectDesktopCalendarPrefix
        /// </summary>
        public const string CalendarPrefix = "Veltebex ";
        /// <summary>
        /// The DefaultCalendarName
        /// </summary>
        public const string DefaultCalendarName = "Default Calendar";
        /// <summary>
        /// The DefaultCalendarGuid
        /// </summary>
        public const string DefaultCalendarGuid = "bae651d1-4aa9-eb11-9442-0022481537ec";
        /// <summary>
        /// The Entity namespace
        /// </summary>
        public const string InternalName = "sensei_enterprisecalendar";

        /// <summary>
        /// The Id field namespace
        /// </summary>
        public const string Id = "sensei_enterprisecalendarid";
        /// <summary>
        /// The Name field namespace
        /// </summary>
        public const string Name = "sensei_name";
        /// <summary>
        /// The HoursPerWorkDay field namespace
        /// </summary>
        public const string HoursPerWorkDay = "sensei_hoursperworkday";
        /// <summary>
        /// The MondayIsWorkday field namespace
        /// </summary>
        public const string MondayIsWorkday = "sensei_mondayisworkday";
        /// <summary>
        /// The TuesdayIsWorkday field namespace
        /// </summary>
        public const string TuesdayIsWorkday = "sensei_tuesdayisworkday";
        /// <summary>
        /// The WednesdayIsWorkday field namespace
        /// </summary>
        public const string WednesdayIsWorkday = "sensei_wednesdayisworkday";
        /// <summary>
        /// The ThursdayIsWorkday field namespace
        /// </summary>
        public const string ThursdayIsWorkday = "sensei_thursdayisworkday";
        /// <summary>
        /// The FridayIsWorkday field namespace
        /// </summary>
        public const string FridayIsWorkday = "sensei_fridayisworkday";
        /// <summary>
        /// The SaturdayIsWorkday field namespace
        /// </summary>
        public const string SaturdayIsWorkday = "sensei_saturdayisworkday";
        /// <summary>
        /// The SundayIsWorkday field namespace
        /// </summary>
        public const string SundayIsWorkday = "sensei_sundayisworkday";
        #endregion
        /// <summary>
        /// The name of the EnterpriseCalendar.
        /// </summary>
        public string EnterpriseCalendarName { get; set; }

        /// <summary>
        /// This is computed from EnterpriseCalendarName on every read. A null name throws because
        /// the conversion calls Replace on it.
        /// </summary>
        public string GetEquivalentProjectDesktopEnterpriseCalendarName
        {
            get {
                return ConvertToProjectDesktopEnterpriseCalendarName(EnterpriseCalendarName);
            }
        }

        /// <summary>
        /// Converts an Enterprise Calendar name to a Project Desktop Enterprise Calendar name with the "Veltebex " prefix.
        /// </summary>
        /// <param name="enterpriseCalendarName">The name of the Enterprise Calendar in Dataverse.</param>
        /// <returns>Project Desktop Enterprise Calendar name with the "Veltebex " prefix.</returns>
        public static string ConvertToProjectDesktopEnterpriseCalendarName(string enterpriseCalendarName)
        {
            // Ampersands are removed first. The name then passes ApplyCharacterLimit with 45, and
            // the 9-character prefix is added afterwards. For example, "R&D" becomes "Veltebex
            // RD".
            return CalendarPrefix + Utilities.ApplyCharacterLimit(enterpriseCalendarName.Replace("&", ""), 45);
        }

        /// <summary>
        /// All CalendarExceptions with this EnterpriseCalendar.
        /// </summary>
        public List<CalendarException> EnterpriseCalendarExceptions { get; set; } = new List<CalendarException>();

        /// <summary>
        /// The guid of the EnterpriseCalendar.
        /// </summary>
        public Guid EnterpriseCalendarGuid { get; set; }

        /// <summary>
        /// The decimal-hourly length of a work day for a BookableResource's time.
        /// </summary>
        public decimal EnterpriseCalendarHoursPerWorkDay { get; set; }

        /// <summary>
        /// Whether the calendar is active on Mondays.
        /// </summary>
        public bool EnterpriseCalendarMondayIsWorkday { get; set; }
        /// <summary>
        /// Whether the calendar is active on Tuesdays.
        /// </summary>
        public bool EnterpriseCalendarTuesdayIsWorkday { get; set; }
        /// <summary>
        /// Whether the calendar is active on Wednesdays.
        /// </summary>
        public bool EnterpriseCalendarWednesdayIsWorkday { get; set; }
        /// <summary>
        /// Whether the calendar is active on Thursdays.
        /// </summary>
        public bool EnterpriseCalendarThursdayIsWorkday { get; set; }
        /// <summary>
        /// Whether the calendar is active on Fridays.
        /// </summary>
        public bool EnterpriseCalendarFridayIsWorkday { get; set; }
        /// <summary>
        /// Whether the calendar is active on Saturdays.
        /// </summary>
        public bool EnterpriseCalendarSaturdayIsWorkday { get; set; }
        /// <summary>
        /// Whether the calendar is active on Sundays.
        /// </summary>
        public bool EnterpriseCalendarSundayIsWorkday { get; set; }

        /// <summary>
        /// Creates an instance of the EnterpriseCalendar class.
        /// </summary>
        public EnterpriseCalendar()
        {

        }

        /// <summary>
        /// Retrieves the work days for a EnterpriseCalendar in a dictionary.
        /// </summary>
        /// <returns>A <string, bool> dictionary with all of the days of the week as text as keys and a boolean indicating whether the calendar is active on that day as values.</returns>
        public Dictionary<string, bool> GetWorkingDays()
        {
            // The keys are fixed three-letter English abbreviations that do not depend on culture,
            // in Monday to Sunday order.
            return new Dictionary<string, bool>
            {
                { "Mon", this.EnterpriseCalendarMondayIsWorkday },
                { "Tue", this.EnterpriseCalendarTuesdayIsWorkday },
                { "Wed", this.EnterpriseCalendarWednesdayIsWorkday },
                { "Thu", this.EnterpriseCalendarThursdayIsWorkday },
                { "Fri", this.EnterpriseCalendarFridayIsWorkday },
                { "Sat", this.EnterpriseCalendarSaturdayIsWorkday },
                { "Sun", this.EnterpriseCalendarSundayIsWorkday }
            };
        }

        /// <summary>
        /// Converts an EntityCollection with matching fields created by QueryExpression.ColumnSets or 
        /// Query-By-Attribute queries to a list of formatted EnterpriseCalendars.
        /// </summary>
        /// <param name="CalendarsWithExceptions">EntityCollection of EnterpriseCalendars with any associated CalendarExceptions.</param>
        /// <param name="alias">The table alias used for each attribute.</param>
        /// <returns>A list of property-populated EnterpriseCalendars.</returns>
        public static List<EnterpriseCalendar> ConvertEntityCollectionWithExceptionsToEnterpriseCalendars(EntityCollection CalendarsWithExceptions, string alias = "ab")
        {
            // Rows are grouped by the calendar record Id. A query that links to calendar
            // exceptions returns one row per exception, so the same calendar can appear on several
            // rows, and each such row adds one exception.
            Dictionary<Guid, EnterpriseCalendar> guidFilteredOnlyEnterpriseCalendars = new Dictionary<Guid, EnterpriseCalendar>();
            // A null collection produces an empty list instead of throwing.
            if (CalendarsWithExceptions != null)
            {
                foreach (Entity entity in CalendarsWithExceptions.Entities)
                {
                    Guid entityId = entity.Id;
                    EnterpriseCalendar currentCalendar = null;
                    if (!guidFilteredOnlyEnterpriseCalendars.ContainsKey(entityId))
                    {
                        currentCalendar = new EnterpriseCalendar();
                        guidFilteredOnlyEnterpriseCalendars.Add(entityId, currentCalendar);
                    }
                    else
                    {
                        guidFilteredOnlyEnterpriseCalendars.TryGetValue(entityId, out currentCalendar);
                    }

                    // The calendar columns are reassigned on every row with the same Id, so the
                    // values from the last such row are kept.
                    currentCalendar.EnterpriseCalendarName = TryGetAttributeValue<string>(entity, EnterpriseCalendar.Name);
                    currentCalendar.EnterpriseCalendarGuid = TryGetAttributeValue<Guid>(entity, EnterpriseCalendar.Id);
                    currentCalendar.EnterpriseCalendarHoursPerWorkDay = TryGetAttributeValue<decimal>(entity, EnterpriseCalendar.HoursPerWorkDay);
                    currentCalendar.EnterpriseCalendarMondayIsWorkday = TryGetAttributeValue<bool>(entity, EnterpriseCalendar.MondayIsWorkday);
                    currentCalendar.EnterpriseCalendarTuesdayIsWorkday = TryGetAttributeValue<bool>(entity, EnterpriseCalendar.TuesdayIsWorkday);
                    currentCalendar.EnterpriseCalendarWednesdayIsWorkday = TryGetAttributeValue<bool>(entity, EnterpriseCalendar.WednesdayIsWorkday);
                    currentCalendar.EnterpriseCalendarThursdayIsWorkday = TryGetAttributeValue<bool>(entity, EnterpriseCalendar.ThursdayIsWorkday);
                    currentCalendar.EnterpriseCalendarFridayIsWorkday = TryGetAttributeValue<bool>(entity, EnterpriseCalendar.FridayIsWorkday);
                    currentCalendar.EnterpriseCalendarSaturdayIsWorkday = TryGetAttributeValue<bool>(entity, EnterpriseCalendar.SaturdayIsWorkday);
                    currentCalendar.EnterpriseCalendarSundayIsWorkday = TryGetAttributeValue<bool>(entity, EnterpriseCalendar.SundayIsWorkday);

                    List<CalendarException> currentExceptionList = currentCalendar.EnterpriseCalendarExceptions;

                    // Exception columns are read under the alias prefix. That prefix must match
                    // the link-entity alias used in the query, which defaults to "ab".
                    if (entity.Contains($"{alias}.sensei_name")) // Only matters if we linked to calendar exceptions table and there is more than one record.
                    {
                        CalendarException exception = new CalendarException();
                        exception.CalendarExceptionName = TryGetAttributeValue<string>(entity, CalendarException.Name, alias);
                        exception.CalendarExceptionGuid = TryGetAttributeValue<Guid>(entity, CalendarException.Id, alias);
                        exception.CalendarExceptionBookableResource = TryGetAttributeValue<Guid>(entity, CalendarException.BookableResource, alias);
                        exception.CalendarExceptionEnterpriseCalendar = TryGetAttributeValue<Guid>(entity, CalendarException.EnterpriseCalendarId, alias);
                        exception.CalendarExceptionFrom = TryGetAttributeValue<DateTime>(entity, CalendarException.From, alias);
                        exception.CalendarExceptionTo = TryGetAttributeValue<DateTime>(entity, CalendarException.To, alias);
                        currentExceptionList.Add(exception);
                    }
                }
            }

            // The order of Dictionary.Values is not specified, so the result order should not be
            // relied on to follow the input rows.
            return guidFilteredOnlyEnterpriseCalendars.Values.ToList();
        }

        /// <summary>
        /// Reads a plain column, or, when an alias is given, the AliasedValue stored as
        /// alias.fieldName. It returns default(T) if the entity is null, the field name is empty,
        /// or the column is absent. Pass an empty string for no alias, because a null alias or
        /// field name throws.
        /// </summary>
        public static T TryGetAttributeValue<T>(Entity entity, string fieldName, string alias = "")
        {
            if (entity == null || fieldName.Equals(string.Empty))
            {
                return default(T);
            }
            bool notOmitted = (!alias.Equals(string.Empty));
            string aliasWithDot = (notOmitted) ? alias + "." : "";
            if (!entity.Contains(aliasWithDot + fieldName))
            {
                return default(T);
            }
            // An aliased column arrives wrapped in AliasedValue, and its Value is cast to T. A
            // type mismatch throws, and so does a null Value when T is a value type.
            return (!notOmitted) ? entity.GetAttributeValue<T>(fieldName) : (T)entity.GetAttributeValue<AliasedValue>(aliasWithDot + fieldName)?.Value;
        }

        /// <summary>
        /// Parses the EntepriseCalendar names to display in the selection list box.
        /// </summary>
        /// <param name="baseCalendars">The list of base calendar names.</param>
        /// <returns>A list of EnterpriseCalendars with the "Veltebex " text removed and where "Veltebex" is the start of the base calendar.</returns>
        public static List<string> FilterAndTrimProjectDesktopNamesOfVeltebexPrefix(List<string> baseCalendars)
        {
            // Names that lack the exact, case-sensitive "Veltebex " prefix are dropped, and the
            // names that are kept lose the prefix. For example, "Veltebex Standard" becomes
            // "Standard", while "Standard" is dropped.
            List<string> calendarString = new List<string>();
            foreach (string baseCalendar in baseCalendars)
            {
                if (baseCalendar.StartsWith(CalendarPrefix))
                {
                    calendarString.Add(baseCalendar.Substring(CalendarPrefix.Length));
                }
            }
            return calendarString;
        }

        /// <summary>
        /// Prepares the work and exception days for an Enterprise Calendar.
        /// </summary>
        /// <remarks>
        /// Gets the working and non-working days of a calendar as well as the exceptions for the Calendar then calculates HoursPerWorkDay based on the response.
        /// </remarks>
        /// <param name="ProjectController">The ProjectController.</param>
        /// <param name="EnterpriseCalendarNames">The names of the enterprise calendars.</param>
        /// <returns>A list of <see cref="EnterpriseCalendar"/>.</returns>
        public static async Task<List<EnterpriseCalendar>> GetEnterpriseCalendar(ProjectController ProjectController, List<string> EnterpriseCalendarNames)
        {
            // A single Dataverse call fetches all the named calendars. The rows are then grouped
            // per calendar using the default alias.
            EntityCollection dvResponse = await ProjectController.DataverseService.GetEnterpriseCalendars(EnterpriseCalendarNames);
            return ConvertEntityCollectionWithExceptionsToEnterpriseCalendars(dvResponse);
        }

        /// <summary>
        /// The resource GUIDs are sent as one comma-joined string; for example, two ids become
        /// "id1,id2". An empty list sends an empty string.
        /// </summary>
        public static async Task<List<CalendarException>> GetCalendarExceptions(ProjectController projController, List<string> bookableResourceGuids)
        {
            EntityCollection response = await projController.DataverseService.GetCalendarExceptions(string.Join(",", bookableResourceGuids));
            return CalendarException.ConvertEntityCollectionOfCalendarExceptionsToCalendarExceptions(response);
        }

        public override string ToString()
        {
            // The first line holds the name, Guid and hours per day separated by spaces. Each
            // exception name follows on its own line, indented four spaces. Every line ends with
            // CRLF.
            string stringRepresentationOfReport = (string.Format("{0} {1} {2}{3}", this.EnterpriseCalendarName, this.EnterpriseCalendarGuid.ToString(), this.EnterpriseCalendarHoursPerWorkDay.ToString(), "\r\n"));
            foreach (CalendarException exception in this.EnterpriseCalendarExceptions)
            {
                stringRepresentationOfReport += "    " + exception.CalendarExceptionName + "\r\n";
            }
            return stringRepresentationOfReport;
        }
    }
}
