/*
 * Checks how the separator treats documents it cannot split. Multiple media throw even with
 * ignoring on, and a lone text file throws in both modes. With ignoring on, a text file followed
 * by a PDF is marked Ignored and the PDF is still split. A PNG raises nothing and gets no
 * children.
 */
using CEActSeparation.Settings;
using CECommon;
using CECommon.Structures;
using Xunit;

namespace CEActSeparation.Tests
{
    public class ErrorDocumentTests
    {
        [Fact]
        public void ErrorDocumentsThrowOrAreIgnored()
        {
            SeparationSettings settings = new SeparationSettings();
            WorkflowDocument twoMedia = Files.Document(Files.Make(".pdf", 2));
            twoMedia.Media.Add(new Medium("b.pdf"));
            // The multiple-media check throws although ignoreErrorDocuments is true, so this error
            // is not one that ignoring suppresses.
            Exception ex = Assert.Throws<Exception>(() => Files.Execute(settings, true, twoMedia, Files.Document(Files.Make(".pdf", 2))));
            Assert.StartsWith("Page Separation is not supported for documents with multiple media", ex.Message);

            WorkflowDocument text = new WorkflowDocument("a.txt", "a.txt");
            WorkflowDocument pdf = Files.Document(Files.Make(".pdf", 2));
            // With ignoring on but the text file as the only document, the failure still surfaces
            // as an exception.
            ex = Assert.Throws<Exception>(() => Files.Execute(settings, true, text));
            Assert.Equal("Only PDF and TIF files can be separated", ex.Message);
            Assert.Throws<Exception>(() => Files.Execute(settings, false, text, pdf));

            // With a PDF after the text file, ignoring turns the failure into an Ignored state,
            // its note and an error progress message. The PDF, which has no OCR text, gets the
            // default fixed settings and one child per page, "1 2".
            List<ProgressMessage> messages = Files.Execute(settings, true, text, pdf);

            Assert.Equal(DocumentState.DocumentStates.Ignored, text.DocumentState.State);
            Assert.Equal("Only PDF and TIF files can be separated", text.DocumentState.Note);
            Assert.Contains(messages, m => m.Type == ProgressTypes.Error && m.Message.StartsWith("Error processing file: a.txt"));
            Assert.Equal("1 2", Files.ChildParts(pdf));
            Assert.Equal(DocumentState.DocumentStates.Active, pdf.DocumentState.State);

            WorkflowDocument image = new WorkflowDocument("a.png", "a.png");
            // The PNG causes no exception even with ignoring off, unlike the text file; it just
            // yields no children.
            Files.Execute(settings, false, image);
            Assert.Empty(image.Children);
        }
    }
}
