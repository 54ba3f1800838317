using Veltebex.AddIn.Utils;
using Microsoft.Office.Interop.MSProject;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Veltebex.AddIn.Models
{
    /// <summary>
    /// A calendar exception record: a From to To span of excepted time that is tied to a bookable
    /// resource and an enterprise calendar. The constants are Dataverse logical names, and the
    /// properties hold one converted record.
    /// </summary>
    public class CalendarException
    {
        #region Platform

        /// <summary>
        /// The Entity alias prefix when linking to other entities and no table alias exists.
        /// </summary>
        public const string EntityAlias = "CalendarException";
        /// <summary>
        /// The Entity namespace
        /// </summary>
        public const string InternalName = "sensei_calendarexception";

        /// <summary>
        /// The Id field namespace
        /// </summary>
        public const string Id = "sensei_calendarexceptionid";
        /// <summary>
        /// The Name field namespace
        /// </summary>
        public const string Name = "sensei_name";
        /// <summary>
        /// The Bookable Resource field namespace
        /// </summary>
        public const string BookableResource = "sensei_bookableresource";
        /// <summary>
        /// The Enterprise Calendar field namespace
        /// </summary>
        public const string EnterpriseCalendarId = "sensei_enterprisecalendarid";
        /// <summary>
        /// The Calendar from field namespace
        /// </summary>
        public const string From = "sensei_from";
        /// <summary>
        /// The Calendar to field namespace
        /// </summary>
        public const string To = "sensei_to";
        #endregion

        private string calendarExceptionName;

        /// <summary>
        /// The name of the CalendarException.
        /// </summary>
        public string CalendarExceptionName
        {
            get
            {
                return calendarExceptionName;
            }
            set
            {
                // The setter passes the value through Utilities.ApplyCharacterLimit with 127, so
                // the stored name can differ from the value assigned. Equals compares the stored
                // form.
                calendarExceptionName = Utilities.ApplyCharacterLimit(value, 127);
            }
        }

        /// <summary>
        /// The guid of the CalendarException.
        /// </summary>
        public Guid CalendarExceptionGuid { get; set; }

        /// <summary>
        /// The guid of the BookableResource the CalendarException applies to.
        /// </summary>
        public Guid CalendarExceptionBookableResource { get; set; }

        /// <summary>
        /// The guid of the EnterpriseCalendar the CalendarException applies to.
        /// </summary>
        public Guid CalendarExceptionEnterpriseCalendar { get; set; }

        /// <summary>
        /// ConvertEntityCollectionOfCalendarExceptionsToCalendarExceptions never sets this, so it
        /// stays null there. Equals still compares it.
        /// </summary>
        public string CalendarExceptionEnterpriseCalendarName { get; set; }

        /// <summary>
        /// The date when the CalendarException starts.
        /// </summary>
        public DateTime CalendarExceptionFrom { get; set; }

        /// <summary>
        /// The date when the CalendarException ends.
        /// </summary>
        public DateTime CalendarExceptionTo { get; set; }

        #region Getter-only properties

        /// <summary>
        /// Calculates the duration (length of time) for this CalendarException
        /// </summary>
        /// <returns>TimeSpan representing the length of the excepted time</returns>
        public TimeSpan CalendarExceptionDuration
        {
            get
            {
                // The MinDate and MaxDate pair marks an open-ended exception. It returns
                // TimeSpan.MaxValue instead of subtracting.
                if (CalendarExceptionTo == Constants.MaxDate && CalendarExceptionFrom == Constants.MinDate)
                {
                    return TimeSpan.MaxValue;
                }
                else if (CalendarExceptionTo < CalendarExceptionFrom)
                {
                    // A reversed range returns a fixed span of minus one day, not the actual
                    // negative difference.
                    return TimeSpan.FromDays(-1);
                }
                else if (CalendarExceptionTo > DateTime.MaxValue || CalendarExceptionFrom < DateTime.MinValue)
                {
                    return TimeSpan.FromDays(-1);
                }
                else
                {
                    // For example, From 09:00 and To 17:00 on the same day gives 8 hours.
                    return CalendarExceptionTo - CalendarExceptionFrom; // length of time = finish - start
                }
            }
        }
        #endregion
        /// <summary>
        /// Any MS Project object associated with this CalendarException.
        /// </summary>
        public Microsoft.Office.Interop.MSProject.Exception MSProjectException { get; set; }

        /// <summary>
        /// Creates an instance of the CalendarException class.
        /// </summary>
        public CalendarException()
        {

        }

        /// <summary>
        /// Compares all fields for an instance of the class.
        /// </summary>
        /// <param name="obj">Any object.</param>
        /// <returns>Whether all fields have the same value.</returns>
        public override bool Equals(object obj)
        {
            // Because the types are compared exactly, an instance of a subclass never equals a
            // base instance, even when every field matches.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            CalendarException comparingCalEx = (CalendarException)obj;
            // MSProjectException is compared by reference. Two exceptions with identical fields
            // that wrap different COM objects are therefore unequal.
            return CalendarExceptionName == comparingCalEx.CalendarExceptionName
                && CalendarExceptionGuid == comparingCalEx.CalendarExceptionGuid
                && CalendarExceptionBookableResource == comparingCalEx.CalendarExceptionBookableResource
                && CalendarExceptionEnterpriseCalendar == comparingCalEx.CalendarExceptionEnterpriseCalendar
                && CalendarExceptionEnterpriseCalendarName == comparingCalEx.CalendarExceptionEnterpriseCalendarName
                && CalendarExceptionFrom == comparingCalEx.CalendarExceptionFrom
                && CalendarExceptionTo == comparingCalEx.CalendarExceptionTo
                && MSProjectException == comparingCalEx.MSProjectException;
        }

        /// <summary>
        /// Converts an EntityCollection of CalendarExceptions to a list of CalendarException objects.
        /// </summary>
        /// <param name="calendarExceptions">The result set of CalendarExceptions.</param>
        /// <returns>A list of CalendarException objects.</returns>
        public static List<CalendarException> ConvertEntityCollectionOfCalendarExceptionsToCalendarExceptions(EntityCollection calendarExceptions)
        {
            // An empty collection returns an empty list. A null collection throws when Entities is
            // read.
            List<CalendarException> calendarExceptionsToReturn = new List<CalendarException>();
            foreach (Entity entity in calendarExceptions.Entities)
            {
                // A missing column leaves its out value at the default, Guid.Empty or
                // DateTime.MinValue, instead of throwing.
                entity.TryGetAttributeValue(CalendarException.Id, out Guid calendarExceptionId);
                entity.TryGetAttributeValue(CalendarException.From, out DateTime calendarExceptionFrom);
                entity.TryGetAttributeValue(CalendarException.To, out DateTime calendarExceptionTo);
                // The bookable resource is a lookup, so only its Id is kept. An absent lookup
                // becomes Guid.Empty.
                entity.TryGetAttributeValue(CalendarException.BookableResource, out EntityReference bookableResource);
                entity.TryGetAttributeValue(CalendarException.EnterpriseCalendarId, out Guid enterpriseCalendarId);
                // Unlike the other columns, the name is read through the indexer. A record without
                // sensei_name therefore throws instead of defaulting.
                calendarExceptionsToReturn.Add(new CalendarException
                {
                    CalendarExceptionName = (string)entity[CalendarException.Name],
                    CalendarExceptionGuid = calendarExceptionId,
                    CalendarExceptionFrom = calendarExceptionFrom,
                    CalendarExceptionTo = calendarExceptionTo,
                    CalendarExceptionBookableResource = bookableResource?.Id ?? Guid.Empty,
                    CalendarExceptionEnterpriseCalendar = enterpriseCalendarId
                });
            }

            return calendarExceptionsToReturn;
        }
    }
}
