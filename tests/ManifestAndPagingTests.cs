/*
 * Checks ManifestHandler's version comparisons against a fixed JSON manifest, where a version
 * equal to the minimum passes. It also checks GetCalendarExceptions against a linked plan without
 * mapped resources, and the paging attributes that Utilities.CreateXml adds to a FetchXML query.
 */
using System.Xml;
using Veltebex.AddIn.Manifest;
using Veltebex.AddIn.Utils;
using Xunit;

namespace Veltebex.AddIn.Tests
{
    public class ManifestAndPagingTests
    {
        /// <summary>
        /// Holds two minimums: MinimumVersion for the add-in and MiniumumVeltebexVersion for the
        /// environment's solution.
        /// </summary>
        private const string Manifest = "{\"GA\":{\"LatestRelease\":\"1.4.0.0\",\"MinimumVersion\":\"1.2.0.0\",\"MiniumumVeltebexVersion\":\"2024.08.06.2\"}}";

        [Theory]
        [InlineData("2024.08.06.3", true)]
        [InlineData("2024.08.06.2", true)]
        [InlineData("2024.08.06.1", false)]
        public void ManifestChecksTheMinimumVeltebexVersion(string veltebexVersion, bool satisfied)
        {
            // Only the last part differs between cases: a build one above or equal to the minimum
            // passes, and one below fails.
            Assert.Equal(satisfied, new ManifestHandler(Manifest).SatisfyMinimumVeltebexVersion(veltebexVersion));
        }

        [Theory]
        [InlineData("1.3.0.0", true)]
        [InlineData("1.1.0.0", false)]
        public void ManifestChecksTheMinimumAddInVersion(string addInVersion, bool satisfied)
        {
            // A version above the add-in minimum passes and one below fails.
            Assert.Equal(satisfied, new ManifestHandler(Manifest).SatisfyMinimumVersion(addInVersion));
        }

        [Fact]
        public void CalendarExceptionsWithoutResourcesAreAllTheCalendarExceptions() => Ui.Run(async () =>
        {
            var linked = new LinkedPlan(mapResources: false);
            var all = linked.Rows("sensei_calendarexception", e => true);
            Assert.NotEmpty(all);

            // With no resources mapped, the call must return every calendar exception row in the
            // store.
            Assert.Equal(all.Length, (await linked.Controller.DataverseService.GetCalendarExceptions()).Entities.Count);
        });

        [Fact]
        public void CreateXmlAddsPagingAttributes()
        {
            var doc = new XmlDocument();
            // Page and count become attributes of the fetch element, and the cookie text is kept
            // verbatim as the paging-cookie attribute.
            doc.LoadXml(Utilities.CreateXml("<fetch><entity name='sensei_task' /></fetch>", "<cookie page=\"1\" />", 2, 50));
            var fetch = doc.DocumentElement;

            Assert.Equal("2", fetch.GetAttribute("page"));
            Assert.Equal("50", fetch.GetAttribute("count"));
            Assert.Equal("<cookie page=\"1\" />", fetch.GetAttribute("paging-cookie"));

            // A null cookie adds no paging-cookie attribute.
            doc.LoadXml(Utilities.CreateXml("<fetch />", null, 1, 10));
            Assert.False(doc.DocumentElement.HasAttribute("paging-cookie"));
        }
    }
}
