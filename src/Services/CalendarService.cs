using Microsoft.Office.Interop.MSProject;
using Veltebex.AddIn.Models;
using Veltebex.AddIn.Utils;
using Veltebex.Properties;
using Microsoft.Xrm.Sdk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Veltebex.AddIn.Services
{
    /// <summary>
    /// Static helpers that bring Project desktop base calendars, resource calendars, availabilities
    /// and calendar exceptions in line with bookable resources and enterprise calendars from CDS.
    /// </summary>
    public class CalendarService
    {
        #region BaseCalendar

        /// <summary>
        /// Process bookable resources to determine if base calendars are in sync.
        /// </summary>
        /// <param name="ActiveProject"></param>
        /// <param name="bookableResources"></param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task ProcessBookableResourceBaseCalendars(Project ActiveProject, ProjectController projController, EntityCollection bookableResources, IProgress<LoadingInput> progressBarUpdate = null)
        {
            // get resources on project (not needed now)
            _ = ActiveProject.Resources;

            // get 'Veltebex' enterprise calendars as well as their working days
            List<string> enterpriseCalendarNamesToSync = GetVeltebexCalendarNamesFromBookableResources(bookableResources);             

            // ensure a default calender is synced
            enterpriseCalendarNamesToSync = EnsureDefaultCalendarIsInListToSync(enterpriseCalendarNamesToSync);

            // convert project desktop base calendars to list
            var projectDesktopBaseCalendars = GetBaseCalendarsProjectDesktop(ActiveProject.BaseCalendars);

            // get current base calendar names
            var projectDesktopBaseCalendarNames = projectDesktopBaseCalendars.Select(c => c.Name).ToList();

            // get a list of missing calendars in desktop base calendars
            CompareBaseCalendarsToSyncVeltebexProjectDesktop(enterpriseCalendarNamesToSync.Select(calendarName => EnterpriseCalendar.ConvertToProjectDesktopEnterpriseCalendarName(calendarName)).ToList(), projectDesktopBaseCalendarNames)
                .ForEach(baseCalendarName =>
                {
                    // Missing calendars are created through the application before the list is
                    // re-read, so the setup loop below can find them by name.
                    ActiveProject.BaseCalendars.Application.BaseCalendarCreate(baseCalendarName);
                });

            // pull the new project desktop calendars
            projectDesktopBaseCalendars = GetBaseCalendarsProjectDesktop(ActiveProject.BaseCalendars);

            // get enterprise calenders
            var enterpriseCalendars = await EnterpriseCalendar.GetEnterpriseCalendar(projController, enterpriseCalendarNamesToSync);

            // for each enterprise calendar setup the calendar
            int counter = 0;
            int total = enterpriseCalendars.Count;

            // Progress is reported before each calendar is set up, so the count runs from 1 to
            // total.
            enterpriseCalendars.ForEach(enterpriseCalendar =>
            {
                counter++;

                progressBarUpdate?.Report(new LoadingInput(true, string.Format("{0} - {1}/{2}", Veltebex.Properties.Resources.CalendarService_SynchoniseEnterpriseCalendars, counter, total)));

                SetupEnterpriseBaseCalendar(enterpriseCalendar, projectDesktopBaseCalendars);
            });
        }

        #endregion

        #region ResourceCalendar

        /// <summary>
        /// Processes the resource calendars to ensure they are in sync.
        /// </summary>
        /// <param name="ActiveProject">The active project.</param>
        /// <param name="bookableResources">The bookable resources.</param>
        public static void ProcessBookableResourceResourceCalendars(Project ActiveProject, List<Microsoft.Office.Interop.MSProject.Resource> projectDesktopResources, EntityCollection bookableResources, IProgress<LoadingInput> progressBarUpdate = null)
        {
            _ = ActiveProject.Resources;

            var i = 0;
            var total = bookableResources.Entities.Count;

            foreach (var bookableResource in bookableResources.Entities)
            {
                i++;

                if (progressBarUpdate != null)
                {
                    progressBarUpdate.Report(new LoadingInput(true, string.Format("{0} - {1}/{2}",Veltebex.Properties.Resources.CalendarService_SynchoniseResourceCalendars, i, total)));
                }

                // Resources with no desktop match are skipped without error.
                ClearResourceCustomisations(bookableResource, projectDesktopResources);
            }
        }

        #endregion

        #region Calendar

        /// <summary>
        /// Sets up row in the MSP Base Calendars based on data provided from CDS.
        /// </summary>
        /// <param name="enterpriseCalendar"></param>
        /// <param name="projectDesktopBaseCalendars"></param>
        public static void SetupEnterpriseBaseCalendar(EnterpriseCalendar enterpriseCalendar, List<Calendar> projectDesktopBaseCalendars)
        {
            // The match uses the same name conversion as creation. If no desktop calendar matches,
            // the enterprise calendar is skipped silently.
            Calendar? calendar = projectDesktopBaseCalendars.FirstOrDefault(baseCalendar => baseCalendar.Name.Equals(EnterpriseCalendar.ConvertToProjectDesktopEnterpriseCalendarName(enterpriseCalendar.EnterpriseCalendarName)));

            if (calendar == null)
            {
                return;
            }

            // One start/finish pair is applied to every working weekday, so all workdays in a
            // calendar share the same hours.
            Tuple<TimeSpan, TimeSpan> startFinish = CalculateWorkingHours((double)enterpriseCalendar.EnterpriseCalendarHoursPerWorkDay);

            // delete all work weeks
            foreach (var workWeek in calendar.WorkWeeks)
            {
                ((WorkWeek)workWeek).Delete();
            }

            // process each weekday individually
            foreach (WeekDay weekDay in calendar.WeekDays)
            {
                // Work weeks are deleted before weekdays are set, so the weekday hours apply
                // across the whole calendar.
                CalendarSetWeekDaysWorkHours(enterpriseCalendar, startFinish.Item1, startFinish.Item2, weekDay);
            }
        }

        #endregion

        #region ResourceCalendar

        /// <summary>
        /// Clears the resource customisations for a specified bookable resource.
        /// </summary>
        /// <param name="bookableResource">The bookable resource.</param>
        /// <param name="resourcesProjectDesktop">The resources.</param>
        public static void ClearResourceCustomisations(Entity bookableResource, List<Microsoft.Office.Interop.MSProject.Resource> resourcesProjectDesktop)
        {
            var resourceProjectDesktop = GetProjectDesktopResourceFromEntity(bookableResource, resourcesProjectDesktop);

            if (resourceProjectDesktop == null)
            {
                return;
            }

            // ResourceType defines what calendar eg default, virtual, etc. so orgname can be different. (this business rule may change)
            bookableResource.TryGetAttributeValue("sensei_resourcetype", out OptionSetValue resourceType);

            // Enterprise Calendar, if following the default rule there may be no calendar.
            bookableResource.TryGetAttributeValue("sensei_enterprisecalendar", out EntityReference enterpriseCalendar);

            string mapToBaseCalendarName = GetBaseEnterpriseCalendarNameToMap(resourceType, enterpriseCalendar);

            // An empty mapping leaves the resource's base calendar and its customisations
            // untouched.
            if (mapToBaseCalendarName == string.Empty)
            {
                return;
            }

            // refresh calendar & apply
            resourceProjectDesktop.BaseCalendar = mapToBaseCalendarName;

            // clear specific resource calendar workdays & weekdays
            ClearResourceCalendarWorkDaysWeekDays(resourceProjectDesktop);
        }

        /// <summary>
        /// Determines which base calendar to map for a resoruce.
        /// </summary>
        /// <param name="resourceType">type of resource</param>
        /// <param name="enterpriseCalendar">current calendar (can be null when it shouldn't)</param>
        /// <returns>The calendar name to map to.</returns>
        public static string GetBaseEnterpriseCalendarNameToMap(OptionSetValue? resourceType, EntityReference? enterpriseCalendar)
        {
            // A missing resource type yields no mapping, even when an enterprise calendar
            // reference is present.
            if (resourceType == null)
            {
                return string.Empty;
            }

            // if we have the enterprise calendar then map to it.
            string mapToBaseCalendarName = string.Empty;

            if (enterpriseCalendar != null)
            {
                mapToBaseCalendarName = EnterpriseCalendar.ConvertToProjectDesktopEnterpriseCalendarName(enterpriseCalendar?.Name);
            }

            // if the resource is named and we don't have the enterprise calender add the default calendar
            BookableResource.BookableResourceTypes resourceTypeEnum = (BookableResource.BookableResourceTypes)resourceType.Value;

            // A named resource without an enterprise calendar falls back to the default calendar.
            // A generic resource without one gets an empty name and is left unchanged by the
            // caller.
            if(resourceTypeEnum != BookableResource.BookableResourceTypes.Generic 
                && resourceTypeEnum == BookableResource.BookableResourceTypes.Named && enterpriseCalendar == null)
            {
                // This name is assigned as-is, without the conversion applied to enterprise
                // calendar names.
                mapToBaseCalendarName = "Veltebex Default Calendar";
            }
            
            return mapToBaseCalendarName;
        }

        /// <summary>
        /// Clears the resource calendar work days and week days.
        /// </summary>
        /// <param name="resourceProjectDesktop">customisation resource</param>
        private static void ClearResourceCalendarWorkDaysWeekDays(Microsoft.Office.Interop.MSProject.Resource resourceProjectDesktop)
        {
            // delete all work weeks for resource
            foreach (var workWeek in resourceProjectDesktop.Calendar.WorkWeeks)
            {
                ((WorkWeek)workWeek).Delete();
            }

            // update weekdays to use weekday from base calendar - resetting them
            foreach (WeekDay weekDay in resourceProjectDesktop.Calendar.WeekDays)
            {   
                weekDay.Default();
            }
        }

        /// <summary>
        /// Sets weekday work hours (start and finish)
        /// </summary>
        /// <param name="enterpriseCalendar">the enterprise calendar we are using - from CDS</param>
        /// <param name="start">work start (ts)</param>
        /// <param name="finish">work finish (ts)</param>
        /// <param name="weekDay">reference to the weekday</param>
        public static void CalendarSetWeekDaysWorkHours(EnterpriseCalendar enterpriseCalendar ,TimeSpan start, TimeSpan finish, WeekDay weekDay)
        {
            // clear shifts for days so it is only work hours that are present;
            if (enterpriseCalendar.EnterpriseCalendarHoursPerWorkDay > 0)
            {
                // All five shifts are cleared only when hours per day is positive. With zero hours
                // the existing shifts stay, and workdays still get Shift1 set to 00:00–00:00.
                Shift[] shifts = new Shift[] { weekDay.Shift1, weekDay.Shift2, weekDay.Shift3, weekDay.Shift4, weekDay.Shift5 };

                foreach (Shift shift in shifts)
                {
                    shift.Clear();
                }
            }
            
            // Every weekday the calendar yields needs an entry in the working-days map under its
            // Name.
            SetWeekDayWorkHours(enterpriseCalendar.GetWorkingDays()[weekDay.Name], weekDay, start, finish);
        }

        /// <summary>
        /// Sets field values for an individual week day.
        /// </summary>
        /// <param name="weekDay">weekday from project</param>
        /// <param name="start">start time</param>
        /// <param name="finish">finish time</param>
        private static void SetWeekDayWorkHours(bool isWorkday, WeekDay weekDay, TimeSpan start, TimeSpan finish)
        {   
            // Non-working days are left as they are after the shift clear, so they carry no
            // working time.
            if (isWorkday)
            {
                // Formats on a 12-hour clock with the current culture's AM/PM designator. An end
                // of 24:00 rolls into the next day and prints as 12:00 AM.
                weekDay.Shift1.Start = (System.DateTime.Today + start).ToString("hh:mm tt");
                weekDay.Shift1.Finish = (System.DateTime.Today + finish).ToString("hh:mm tt");
            }
        }

        /// <summary>
        /// Gets the base calendars as a list.
        /// </summary>
        /// <param name="baseCalendars">The base calendars.</param>
        /// <returns></returns>
        private static List<Calendar> GetBaseCalendarsProjectDesktop(Calendars baseCalendars)
        {
            var baseCalendarList = new List<Calendar>();

            /* Note: base calendars can't be cast into an array directly,
             * so we loop through them instead.
            */
            foreach (Calendar cal in baseCalendars)
            {
                baseCalendarList.Add(cal);
            }
            
            return baseCalendarList;
        }

        #endregion

        #region Helper Methods
        /// <summary>
        /// gets project desktop resource from Dataverse entity
        /// </summary>
        /// <param name="bookableResource"></param>
        /// <param name="resources"></param>
        /// <returns></returns>

        private static Microsoft.Office.Interop.MSProject.Resource GetProjectDesktopResourceFromEntity(Entity bookableResource, List<Microsoft.Office.Interop.MSProject.Resource> resources)
        {
            var resourcesList = new List<Microsoft.Office.Interop.MSProject.Resource>();

            /* Note: resources are copied into a new list by looping through them.
            */
            foreach (Microsoft.Office.Interop.MSProject.Resource resource in resources)
            {
                resourcesList.Add(resource);
            }


            // Text30 must hold the entity Id in uppercase hyphenated GUID form. Lowercase or
            // braced values never match, and the first matching resource wins.
            int index = resourcesList.FindIndex(item => item.Text30 == bookableResource.Id.ToString().ToUpper());

            if (index >= 0)
            {
                return resourcesList[index];
            }
            else
            {
                return null;
            }
        }

        public static bool UpdateStartFinishOnResources(EntityCollection bookableResources, Microsoft.Office.Interop.MSProject.Resources resourcesProjectDesktop)
        {
            foreach (Microsoft.Office.Interop.MSProject.Resource resource in resourcesProjectDesktop)
            {
                // if the resource has a bookable resource reference.
                if (resource != null)
                {
                    if (resource.Text30 != string.Empty)
                    {
                        // An unmatched Text30 yields the full min–max range, which clears that
                        // resource's availability restrictions.
                        Tuple<DateTime, DateTime> startFinish = GetBookableResourceStartFinish(bookableResources.Entities.FirstOrDefault(bookableResource => bookableResource["sensei_bookableresourceid"].ToString().ToUpper().Equals(resource.Text30)));                        
                        SetStartFinishOnResource(resource, startFinish);
                    }
                }
            }

            // Always returns true; per-resource outcomes are not reported.
            return true;
        }

        public static bool SetStartFinishOnResource(Microsoft.Office.Interop.MSProject.Resource resource, Tuple<DateTime, DateTime> startFinish)
        {
            if (resource == null)
            {
                return true;
            }

            DateTime start = startFinish.Item1;
            DateTime end = startFinish.Item2;
            
            Availability? availability = resource?.Availabilities.Cast<Availability>().FirstOrDefault();

            // Availabilities are rewritten only when the first one differs in from, to or 100%
            // units, and only when start is not after end. A resource with no availability always
            // counts as differing. When start is after end, nothing is changed.
            if ((availability?.AvailableFrom != start || availability?.AvailableTo != end || availability?.AvailableUnit != 100) && start <= end)
            {
                // delete all availabilities
                if (resource != null)
                {
                    foreach (Availability availabilityItem in resource.Availabilities)
                    {
                        availabilityItem.Delete();
                    }
                }

                // When both bounds are the sentinel min and max dates, availabilities are removed
                // and none is added, which leaves the resource unrestricted. If only one bound is
                // a sentinel, that sentinel is written as a real limit.
                if (!Constants.MinDate.Equals(start) || !Constants.MaxDate.Equals(end))
                {                    // set availability
                    if (resource != null)
                    {
                        resource.Availabilities.Add(start, end, 100);
                    }
                    
                }
            }

            return true; 
        }

        public static Tuple<DateTime, DateTime> GetBookableResourceStartFinish(Entity bookableResource)
        {

            DateTime start = Constants.MinDate;
            DateTime end = Constants.MaxDate;

            // A missing bookable resource means no date limits: the full sentinel range is
            // returned.
            if (bookableResource == null)
            {
                return new Tuple<DateTime, DateTime>(start, end);
            }

            // Values are converted to text and reparsed with the current culture. Unparsable
            // values keep the sentinel, and parsed values are clamped into the MinDate–MaxDate
            // range.
            if (bookableResource.Contains("sensei_startdate") && DateTime.TryParse(bookableResource["sensei_startdate"].ToString(), out DateTime startDateTime))
            {
                if(startDateTime < Constants.MinDate)
                {
                    startDateTime = Constants.MinDate;
                }else if(startDateTime > Constants.MaxDate)
                {
                    startDateTime = Constants.MaxDate;
                }

                start = startDateTime;
            }

            if (bookableResource.Contains("sensei_enddate") && DateTime.TryParse(bookableResource["sensei_enddate"].ToString(), out DateTime endDateTime))
            {
                if (endDateTime < Constants.MinDate)
                {
                    endDateTime = Constants.MinDate;
                }
                else if (endDateTime > Constants.MaxDate)
                {
                    endDateTime = Constants.MaxDate;
                }

                end = endDateTime;
            }

            return Tuple.Create(start, end);
        }

        /// <summary>
        /// Calculates the start/end for the enterprise calendar based on specified number of hours.
        /// </summary>
        /// <param name="workingHours">number of working hours</param>
        /// <returns></returns>
        public static Tuple<TimeSpan, TimeSpan> CalculateWorkingHours(double workingHours)
        {
            if (workingHours <= 0)
            {
                return new Tuple<TimeSpan, TimeSpan>(TimeSpan.Zero, TimeSpan.Zero);
            }

            TimeSpan start = new TimeSpan(9, 0, 0); // 09:00
            TimeSpan end;

            if (workingHours > 15 && workingHours <= 24)
            {
                // 15-24: 8am-Midnight
                double hoursToMinus = Math.Ceiling(workingHours) - 15; // taking 1 from standard 9am
                // Above 15 hours, start moves earlier by the rounded-up excess so the day ends
                // near midnight. For example, 20 gives 9 − (20 − 15) = 04:00 to 24:00, and 15.5
                // gives 9 − 1 = 08:00 to 23:30.
                start -= TimeSpan.FromHours(hoursToMinus);
            }
            else if (workingHours > 24 || workingHours < 0)
            {              
                workingHours = 8; // reset to a standard to fix defects
            }

            end = start + TimeSpan.FromHours(workingHours);

            return new Tuple<TimeSpan, TimeSpan>(start, end);
        }

        /// <summary>
        /// Compares base calendars and lists missing ones so they can be added.
        /// </summary>
        /// <param name="veltebexCalendarNames">current veltebex calendars being synced (taked from resources)</param>
        /// <param name="projectDesktopBaseCalendarNames">base calendar names in the project desktop</param>
        /// <returns>list of missing calendars not present in the project desktop.</returns>
        public static List<string> CompareBaseCalendarsToSyncVeltebexProjectDesktop(List<string> veltebexCalendarNames, List<string> projectDesktopBaseCalendarNames)
        {
            List<string> missingCalendarNames = new List<string>();
            foreach (string enterpriseCalendarName in veltebexCalendarNames)
            {
                // Name matching is exact and case-sensitive, so a calendar differing only in case
                // is reported missing and created again.
                if (projectDesktopBaseCalendarNames.FirstOrDefault(target => target.Equals(enterpriseCalendarName)) == null)
                {
                    missingCalendarNames.Add(enterpriseCalendarName);
                }
            }

            return missingCalendarNames;
        }

        /// <summary>
        /// Ensures the 'Default Calendar' is added to the calendars being synced.
        /// </summary>
        /// <param name="enterpriseCalendarNamesToSync">list of calendar names</param>
        /// <returns>list of calendar names with default calendar added if it didn't already exist.</returns>
        public static List<string> EnsureDefaultCalendarIsInListToSync(List<string> enterpriseCalendarNamesToSync)
        {
            // Mutates and returns the caller's list. The check is exact and case-sensitive.
            if (!enterpriseCalendarNamesToSync.Contains("Default Calendar"))
            {
                enterpriseCalendarNamesToSync.Add("Default Calendar");
            }

            return enterpriseCalendarNamesToSync;
        }

        /// <summary>
        /// Gets a list of enterprise (EC) calendar labels from bookable resources.
        /// </summary>
        /// <param name="bookableResources">resources</param>
        /// <returns>list of EC labels.</returns>
        public static List<string> GetVeltebexCalendarNamesFromBookableResources(EntityCollection bookableResources)
        {
            var calendarNameToIdMap = new Dictionary<string, Guid>();

            var calendarNameMap = new Dictionary<string, string>();

            foreach (Entity bookableResource in bookableResources.Entities)
            {
                if (bookableResource.Contains("sensei_enterprisecalendar"))
                {
                    EntityReference enterpriseCalendar = bookableResource.GetAttributeValue<EntityReference>("sensei_enterprisecalendar");

                    // A present attribute holding null is skipped rather than treated as a
                    // calendar.
                    if (enterpriseCalendar != null)
                    {
                        string convertedEnterpriseCalendarLabel = EnterpriseCalendar.ConvertToProjectDesktopEnterpriseCalendarName(enterpriseCalendar.Name);

                        // found collision: same label for a different calendar
                        
                        if (calendarNameToIdMap.ContainsKey(convertedEnterpriseCalendarLabel))
                        {

                            // The same calendar Id appearing on several resources is fine. Two
                            // different Ids whose converted labels coincide stop the whole sync
                            // with an exception.
                            if (!calendarNameToIdMap[convertedEnterpriseCalendarLabel].Equals(enterpriseCalendar.Id))
                            {
                                throw new System.Exception("Collision between duplicate Enterprise Calendar name label: '" + convertedEnterpriseCalendarLabel + "' and '" + enterpriseCalendar.Name +"' from Veltebex. If name is greater than 45 characters it is trimmed potentially causing collision.");
                            }
                        }

                        calendarNameToIdMap[convertedEnterpriseCalendarLabel] = enterpriseCalendar.Id;
                        calendarNameMap[convertedEnterpriseCalendarLabel] = enterpriseCalendar.Name;
                    }
                }
            }

            // Returns the original enterprise names, not the converted labels: one per converted
            // label, with the last name seen for that label winning.
            return calendarNameMap.Values.ToList();
        }
        #endregion


        #region Exceptions

        /// <summary>
        /// Handles the update of base calendar exceptions to ensure base calendars are in sync.
        /// </summary>
        /// <param name="activeProject">current project</param>
        /// <param name="projController">project controller - ref CDS</param>
        /// <param name="bookableResources">resources</param>
        public static async System.Threading.Tasks.Task ProcessBookableResourceBaseCalendarExceptions(Project activeProject, ProjectController projController, EntityCollection bookableResources)
        {
            // get veltebex calendars to sync
            List<string> enterpriseCalendarNamesToSync = GetVeltebexCalendarNamesFromBookableResources(bookableResources);

            // ensure a default calender is synced
            enterpriseCalendarNamesToSync = EnsureDefaultCalendarIsInListToSync(enterpriseCalendarNamesToSync);

            // get veltebex ec - mapping exceptions to name for later processing
            var enterpriseCalendars = (await EnterpriseCalendar.GetEnterpriseCalendar(projController, enterpriseCalendarNamesToSync)).GroupBy(enterpriseCalendar => enterpriseCalendar.EnterpriseCalendarName);


            // get project desktop basecalendars (not at bookableResource level)
            Calendars baseCalendarsProjectDesktop = activeProject.BaseCalendars;

            // convert to list
            var baseCalendarsProjectDesktopList = new List<Calendar>();
            foreach(Calendar calendar in baseCalendarsProjectDesktop)
            {
                baseCalendarsProjectDesktopList.Add(calendar);
            }

            // Only the first enterprise calendar in each name group supplies exceptions; any
            // others with the same name are ignored.
            foreach(var ec in enterpriseCalendars)
            {   
                // get calendar exceptions for ec
                List<CalendarException> calendarExceptions = ec.First().EnterpriseCalendarExceptions.ToList();

                // get project calendar for ec
                string calendarName = ec.First().EnterpriseCalendarName;              
                var projectCalendar = baseCalendarsProjectDesktopList.FirstOrDefault(calendar => calendar.Name.Equals(EnterpriseCalendar.ConvertToProjectDesktopEnterpriseCalendarName(calendarName)));

                // Enterprise calendars with no desktop counterpart are skipped.
                if(projectCalendar != null)
                {
                    ManageCalendarExceptions(projectCalendar, calendarExceptions);
                }
            }
        }

        /// <summary>
        /// Handles the update of resource calendar exceptions to ensure project resource calendars are in sync.
        /// </summary>
        /// <param name="projController">Controller access for CDS service access.</param>
        /// <param name="resources">The resources.</param>
        /// <param name="bookableResources">The bookable resources.</param>
        public static async System.Threading.Tasks.Task ProcessBookableResourceResourceCalendarExceptions(ProjectController projController, List<Microsoft.Office.Interop.MSProject.Resource> resources, EntityCollection bookableResources)
        {
            // lists
            List<Entity> bookableResourcesList = new List<Entity>();

            foreach(Entity bookableResource in bookableResources.Entities)
            {
                bookableResourcesList.Add(bookableResource);
            }

            // get calendar exceptions keyed by bookable resource
            List<CalendarException> calendarExceptions = await EnterpriseCalendar.GetCalendarExceptions(projController, bookableResourcesList.Select(bookableResource => bookableResource.Id.ToString().ToUpper()).ToList());

            // get project desktop resources
            List<Microsoft.Office.Interop.MSProject.Resource> projectDesktopResources = new List<Microsoft.Office.Interop.MSProject.Resource>();

            foreach (Microsoft.Office.Interop.MSProject.Resource resource in resources)
            {
                // Only resources with a non-empty Text30 can be matched to a bookable resource.
                if(resource.Text30 != null)
                {
                    if (!resource.Text30.Equals(string.Empty))
                    {
                        projectDesktopResources.Add(resource);
                    }
                }
            }

            // group by resource to process individually
            foreach (var groupedExceptions in calendarExceptions.GroupBy(exception => exception.CalendarExceptionBookableResource))
            {
                // get the resource to get the project resource - get the calendar from it via reference in memory lookup
                Microsoft.Office.Interop.MSProject.Resource projectDesktopResource = projectDesktopResources.FirstOrDefault(resource => resource.Text30.Equals(groupedExceptions.Key.ToString().ToUpper()));
                // Exceptions for bookable resources with no matching desktop resource are dropped.
                if (projectDesktopResource != null)
                {
                    ManageCalendarExceptions(projectDesktopResource.Calendar, groupedExceptions.ToList());
                }
            }
        }

        /// <summary>
        /// New exceptions are merged so none overlap, then diffed against the calendar's current
        /// ones. Only the differences are deleted or added.
        /// </summary>
        private static void ManageCalendarExceptions(Calendar calendar, List<CalendarException> newExceptions)
        {
            List<CalendarException> currentExceptions = GetCurrentExceptions(calendar);

            List<CalendarException> internalConsolidatedExceptions = DestackExceptions(newExceptions);

            // <exceptionsToDelete, newException>
            (List<CalendarException> toRemove, List<CalendarException> toAdd) = CompareExceptions(currentExceptions, internalConsolidatedExceptions);


            ExecuteChanges(calendar, toRemove, toAdd);
        }

        private static List<CalendarException> GetCurrentExceptions(Calendar calendar)
        {
            List<Microsoft.Office.Interop.MSProject.Exception> exceptions = new List<Microsoft.Office.Interop.MSProject.Exception>();
            foreach (Microsoft.Office.Interop.MSProject.Exception exception in calendar.Exceptions)
            {
                exceptions.Add(exception);
            }

            List<CalendarException> calendarExceptionList = new List<CalendarException>();

            exceptions.ForEach(exception =>
            {
                // Keeps the desktop exception object so ExecuteChanges can delete it directly.
                CalendarException cx = new()
                {
                    CalendarExceptionName = exception.Name,
                    CalendarExceptionFrom = exception.Start,
                    CalendarExceptionTo = exception.Finish,
                    MSProjectException = exception
                };

                calendarExceptionList.Add(cx);
            });

            return calendarExceptionList;
        }

        /// <summary>
        /// Sorts the caller's list in place by start date. It keeps only the longest exception per
        /// start date, then walks those heads in start order so the result has no overlapping
        /// ranges.
        /// </summary>
        public static List<CalendarException> DestackExceptions(List<CalendarException> exceptions)
        {
            exceptions.Sort((ex1, ex2) => DateTime.Compare(ex1.CalendarExceptionFrom, ex2.CalendarExceptionFrom));
            var groupedExceptions = exceptions.GroupBy(ex => ex.CalendarExceptionFrom).ToDictionary(g => g.Key, g => g.ToList());

            List<CalendarException> result = new();
            List<CalendarException> headsOfGroup = new();

            // group and pull the 'heads' out
            foreach (var exceptionGroup in groupedExceptions.Values)
            {
                // GetNextBubble sorts the group in place by descending duration and takes the
                // first. Groups from GroupBy are never empty, so First has an element.
                var head = GetNextBubble(exceptionGroup);
                headsOfGroup.Add(head);
            }

            // Reversing before building the stack puts the first head on top, so pops follow the
            // order of headsOfGroup.
            var stackExceptionList = new Stack<CalendarException>(headsOfGroup.AsEnumerable().Reverse());

            // things to note here: we need to ensure that stack is ordered.
            while (stackExceptionList.Count > 0)
            {
                // The comparison is strict: a head starting on the same date the last kept
                // exception ends takes the overlap path.
                if (result.Count == 0 || stackExceptionList.Peek().CalendarExceptionFrom > result.Last().CalendarExceptionTo)
                {
                    result.Add(stackExceptionList.Pop());
                }
                else
                {
                    // if the moving one has overlap
                    DestackCalendarExceptionsToAvoidOverlaps(result, stackExceptionList);
                }
            }

            return result;
        }

        private static void DestackCalendarExceptionsToAvoidOverlaps(List<CalendarException> destackedCalendarExceptions, Stack<CalendarException> stackExceptionList)
        {
            // start by collecting the conflicting items - ie can't be ones roughly the same as the destack.
            List<CalendarException> conflicts = new List<CalendarException>();          

            // Pops every pending head that starts on or before the day after the last kept
            // exception ends, so touching exceptions are handled here as well as overlapping ones.
            while(stackExceptionList.Count > 0 && stackExceptionList.Peek().CalendarExceptionFrom <= (destackedCalendarExceptions.Last().CalendarExceptionTo.AddDays(1)))
            {
                conflicts.Add(stackExceptionList.Pop());
            }

            // store pops that are 0 days - normal exceptions.
            List<CalendarException> zeroDayExceptionsToRemove = new List<CalendarException>();
            foreach (CalendarException conflict in conflicts)
            {
                // Moves each popped exception's start, in place on the caller's object, to the day
                // after the last kept exception ends. Overlapping later exceptions are trimmed
                // from the front rather than split.
                conflict.CalendarExceptionFrom = destackedCalendarExceptions.Last().CalendarExceptionTo.AddDays(1);

                // log default exception ones to remove
                if (conflict.CalendarExceptionDuration == TimeSpan.FromDays(-1))
                {
                    zeroDayExceptionsToRemove.Add(conflict);
                }
            }

            // remove default exceptions
            foreach (CalendarException conflictToRemove in zeroDayExceptionsToRemove)
            {
                conflicts.Remove(conflictToRemove);
            }

            // sort conflicting ones we can recursively.
            if (conflicts.Count > 0)
            {
                // pull next bubble out
                CalendarException? calendarExceptionBubble = GetNextBubble(conflicts);

                // add if its not null (there is also potential of all of them being tiny exceptions)
                if (calendarExceptionBubble != null)
                {
                    destackedCalendarExceptions.Add(calendarExceptionBubble);
                }
            }
        }

        private static CalendarException? GetNextBubble(List<CalendarException> exceptionGroup)
        {
            exceptionGroup.Sort((ex1, ex2) => ex2.CalendarExceptionDuration.CompareTo(ex1.CalendarExceptionDuration));
            return exceptionGroup.First();
        }

        public static (List<CalendarException> currentExceptionsToDelete, List<CalendarException> newExceptionsToCreate) CompareExceptions(List<CalendarException> currentCalendarExceptions, List<CalendarException> newCalendarExceptions)
        {
            // This is the same list object as the parameter until the first filter reassigns it.
            // The ToList on return hands back a separate list.
            var exceptionsToRemove = currentCalendarExceptions;
            var exceptionsToAdd = new List<CalendarException>();

            foreach (var newException in newCalendarExceptions)
            {
                // Counts as overlapping when the new start falls inside the current range, the new
                // end falls inside it, or the new range covers it. Ends are inclusive.
                var possibleMatches = currentCalendarExceptions.Where(currentException =>
                    (newException.CalendarExceptionFrom >= currentException.CalendarExceptionFrom && newException.CalendarExceptionFrom <= currentException.CalendarExceptionTo) ||
                    (newException.CalendarExceptionTo >= currentException.CalendarExceptionFrom && newException.CalendarExceptionTo <= currentException.CalendarExceptionTo) ||
                    (newException.CalendarExceptionFrom <= currentException.CalendarExceptionFrom && newException.CalendarExceptionTo >= currentException.CalendarExceptionTo));

                if (possibleMatches.Count() == 0)
                {
                    exceptionsToAdd.Add(newException);
                    continue;
                }

                // A current exception is kept only when start, end and name all match exactly;
                // name comparison is case-sensitive.
                var matchingException = possibleMatches.FirstOrDefault(currentException =>
                    newException.CalendarExceptionFrom == currentException.CalendarExceptionFrom &&
                    newException.CalendarExceptionTo == currentException.CalendarExceptionTo &&
                    newException.CalendarExceptionName.Equals(currentException.CalendarExceptionName));

                if (matchingException != null)
                {
                    // Keeps only current exceptions whose start and end both differ from the
                    // match. Any current exception that shares either the start or the end with it
                    // is also dropped from the delete list.
                    exceptionsToRemove = exceptionsToRemove.Where(currentException => matchingException.CalendarExceptionFrom != currentException.CalendarExceptionFrom && matchingException.CalendarExceptionTo != currentException.CalendarExceptionTo).ToList();
                }
                else
                {
                    exceptionsToAdd.Add(newException);
                }
            }

            return (exceptionsToRemove.ToList(), exceptionsToAdd);
        }

        private static void ExecuteChanges(Calendar calendar, List<CalendarException> toRemove, List<CalendarException> toAdd)
        {
            // Deletions run before additions.
            toRemove.ForEach(calendarException =>
            {
                // Entries without a desktop exception object are skipped.
                calendarException?.MSProjectException?.Delete();
            });


            toAdd.ForEach(calendarException =>
            {
                // Each exception is added as a daily exception covering from–to, with Type.Missing
                // filling the optional arguments.
                calendar.Exceptions.Add(
                    PjExceptionType.pjDaily,
                    calendarException.CalendarExceptionFrom,
                    calendarException.CalendarExceptionTo,
                    1,
                    calendarException.CalendarExceptionName, Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing,
                    Type.Missing);
            });
        }
        #endregion
    }
}
