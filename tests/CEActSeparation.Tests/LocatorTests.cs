/*
 * Runs locator-based separation over PDF and TIFF inputs whose pages each carry one line of
 * recognised text. AddLocator registers a regex locator in the global LocatorsCollection and
 * LocatorSettings points Locator settings at it. Separate builds a file, splits it and reads back
 * the children's pages. The tests cover splitting before found pages, Complex settings where every
 * condition must match, and test mode returning parts without making children. They also cover the
 * position, first-page removal, empty-part and value-change rules.
 */
using CEActSeparation.Locators;
using CEActSeparation.Settings;
using CECommon;
using CECommon.Structures;
using Xunit;

namespace CEActSeparation.Tests
{
    public class LocatorTests
    {
        public static Guid AddLocator(string regex)
        {
            RegexLocator locator = new RegexLocator() { Regex = regex };
            // Separation and validation find the locator by id in the global collection; entries
            // stay there across tests, so each call adds one more.
            LocatorsCollection.AddItemGlobal(locator, false);
            return locator.Id;
        }

        public static SeparationSettings LocatorSettings(string regex)
        {
            SeparationSettings settings = new SeparationSettings() { SeparationType = SeparationTypes.Locator };
            ((SeparationTypeLocator)settings.SeparationTypeObject).LocatorId = AddLocator(regex);
            return settings;
        }

        private static string Separate(string extension, SeparationSettings settings, params string[] pageTexts)
        {
            WorkflowDocument doc = Files.Document(Files.Make(extension, pageTexts.Length), pageTexts);
            Files.Execute(settings, false, doc);
            return Files.ChildParts(doc);
        }

        [Theory]
        [InlineData(".pdf")]
        [InlineData(".tif")]
        public void LocatorSeparatesBeforeEachFoundPage(string extension)
        {
            // INV 1 and INV 2 sit on pages 1 and 4, so parts start there.
            Assert.Equal("1,2,3 4,5", Separate(extension, LocatorSettings("INV \\d+"), "INV 1", "b", "c", "INV 2", "e"));
        }

        [Theory]
        [InlineData(".pdf")]
        [InlineData(".tif")]
        public void ComplexSeparatesWhereAllConditionsMatch(string extension)
        {
            SeparationSettings settings = new SeparationSettings() { SeparationType = SeparationTypes.Complex };
            SettingsTests.UseLocator(settings, AddLocator("INV"));
            SettingsTests.UseLocator(settings, AddLocator("\\d"));

            // Only pages matching both INV and a digit start a part: pages 1 and 4 do, page 2
            // lacks a digit and page 3 lacks INV.
            Assert.Equal("1,2,3 4", Separate(extension, settings, "INV 1", "INV", "x 2", "INV 3"));
        }

        [Theory]
        [InlineData(".pdf")]
        [InlineData(".tif")]
        public void TestModeReturnsThePartsOnly(string extension)
        {
            WorkflowDocument doc = Files.Document(Files.Make(extension, 4), "A1", "x", "B2", "y");
            // IsTest makes SeparatePages return the parts without adding children to the document.
            Separator separator = new Separator(new Messages(), 1, CancellationToken.None) { IsTest = true };

            List<SeparationData> parts = separator.SeparatePages(doc, LocatorSettings("[AB]\\d"), doc.Media[0], new DocumentProcess(1, new List<WorkflowDocument>() { doc }, new Workflow()));

            // PageFrom and PageTo are 0-based and inclusive, and SeparationValue is the text the
            // locator found on the part's first page.
            Assert.Equal(new[] { "0-1 A1", "2-3 B2" }, parts.Select(p => p.PageFrom + "-" + p.PageTo + " " + p.SeparationValue));
            // Each returned part still has its own medium file holding its pages.
            Assert.Equal("1,2 3,4", Files.Parts(parts.Select(p => p.Medium)));
            Assert.Empty(doc.Children);
        }

        [Fact]
        public void PositionValueChangeAndEmptyPartRules()
        {
            SeparationSettings settings = LocatorSettings("S\\d");
            settings.SeparationPosition = SeparationPositions.After;
            // After: the found page 2 ends its part, so the next part starts at page 3.
            Assert.Equal("1,2 3,4,5", Separate(".pdf", settings, "a", "S1", "c", "d", "e"));

            settings.SeparationPosition = SeparationPositions.Both;
            // Both: the found page forms a part of its own, with parts on either side.
            Assert.Equal("1 2 3,4", Separate(".pdf", settings, "a", "S1", "c", "d"));

            settings.SeparationPosition = SeparationPositions.Before;
            settings.RemoveFirstPageSeparator = true;
            // Found pages 1 and 3 start parts and are then dropped, leaving 2 and 4.
            Assert.Equal("2 4", Separate(".pdf", settings, "S1", "b", "S2", "d"));

            settings.EmptyMediaHandling = EmptyMediaHandling.ThrowError;
            // S1 and S2 on adjacent pages leave the first part empty once its first page is
            // removed, which now throws instead of being skipped.
            Exception ex = Assert.Throws<Exception>(() => Separate(".pdf", settings, "S1", "S2", "c"));
            Assert.EndsWith("contains no pages", ex.Message);

            settings = LocatorSettings("S\\d");
            ((SeparationTypeLocator)settings.SeparationTypeObject).SeparateOnValueChange = true;
            // With SeparateOnValueChange a part starts only where the found value differs from the
            // one before, so S1 S1 S2 S2 gives two parts.
            Assert.Equal("1,2 3,4", Separate(".pdf", settings, "S1", "S1", "S2", "S2"));
        }
    }
}
