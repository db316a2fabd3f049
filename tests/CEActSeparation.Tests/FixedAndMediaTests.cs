/*
 * Covers separation that needs no recognised text. Media separation gives one child per medium,
 * and fixed separation splits every Step pages, either into children or back into the document's
 * own media, optionally dropping each part's first page. ProcessPagesGenerator turns page-list
 * expressions into page numbers.
 */
using CEActSeparation.Settings;
using CECommon;
using CECommon.Structures;
using CECommon.Utilities;
using Xunit;

namespace CEActSeparation.Tests
{
    public class FixedAndMediaTests
    {
        [Fact]
        public void MediaTypeGivesAChildForEachMedium()
        {
            // These files are never created; Media separation gets by on their names alone.
            WorkflowDocument doc = new WorkflowDocument("doc", "a.pdf");
            doc.Media.Add(new Medium("b.tif"));
            doc.Media.Add(new Medium("c.pdf"));

            Files.Execute(new SeparationSettings() { SeparationType = SeparationTypes.Media }, false, doc);

            Assert.Equal(new[] { "a.pdf", "b.tif", "c.pdf" }, doc.Children.Select(c => c.Media.Single().FileName));
        }

        [Fact]
        public void FixedPdfSplitsEverySecondPage()
        {
            SeparationSettings settings = new SeparationSettings();
            ((SeparationTypeFixed)settings.SeparationTypeObject).Step = 2;
            WorkflowDocument doc = Files.Document(Files.Make(".pdf", 5));

            Files.Execute(settings, false, doc);

            // Step 2 over five pages starts parts at pages 1, 3 and 5.
            Assert.Equal("1,2 3,4 5", Files.ChildParts(doc));

            // With IsSplitMediaOnly the parts become the document's media instead of children.
            settings.IsSplitMediaOnly = true;
            doc = Files.Document(Files.Make(".pdf", 5));
            Files.Execute(settings, false, doc);

            Assert.Empty(doc.Children);
            Assert.Equal("1,2 3,4 5", Files.Parts(doc.Media));
        }

        [Fact]
        public void FixedTifRemovesEachPartsFirstPage()
        {
            SeparationSettings settings = new SeparationSettings() { RemoveFirstPageSeparator = true };
            ((SeparationTypeFixed)settings.SeparationTypeObject).Step = 2;
            WorkflowDocument doc = Files.Document(Files.Make(".tif", 5));

            List<ProgressMessage> messages = Files.Execute(settings, false, doc);

            // The parts 1,2 3,4 5 each lose their first page, leaving 2, 4 and an empty third part
            // that is skipped with a warning.
            Assert.Equal("2 4", Files.ChildParts(doc));
            Assert.Contains(messages, m => m.Type == ProgressTypes.Warning && m.Message.EndsWith("contains no pages and will be ignored"));
        }

        [Fact]
        public void ProcessPagesFollowListsRangesAndSteps()
        {
            // Arguments are the expression, page count and step. N is the last page, the step
            // thins the pages, and pages past the count are dropped, e.g. "2, 3, 7, 5-9" over four
            // pages leaves 2 and 3.
            Assert.Equal(new[] { 1, 3, 5 }, ProcessPagesGenerator.GenerateProcessPages("1-N", 5, 2));
            Assert.Equal(new[] { 1, 4, 5, 6 }, ProcessPagesGenerator.GenerateProcessPages("1,4-N", 6, 1));
            Assert.Equal(new[] { 2, 3 }, ProcessPagesGenerator.GenerateProcessPages("2, 3, 7, 5-9", 4, 1));
            Assert.Equal(new[] { 4 }, ProcessPagesGenerator.GenerateProcessPages("N", 4, 3));
        }
    }
}
