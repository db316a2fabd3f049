/*
 * Builds temporary PDF and TIFF inputs, wraps them as workflow documents with recognised text,
 * runs the separator over them and reads back which source pages each output file holds. Make
 * encodes each page's number in its width and Pages decodes it, so Parts and ChildParts can print
 * a split such as "1,2 3,4 5". Execute gathers every progress message of one run through Messages.
 * Tests in this assembly run one at a time, since they share global state such as
 * LocatorsCollection and Console.Out.
 */
using CEActSeparation;
using CEActSeparation.Settings;
using CECommon;
using CECommon.Structures;
using ImageMagick;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CEActSeparation.Tests
{
    // Input files whose pages tell themselves apart by their width: page k is 100 + k points (PDF) or 10 + k pixels (TIFF) wide.
    public static class Files
    {
        /// <summary>
        /// Each call writes into a fresh folder named by a new GUID under the temp path, so files
        /// from different calls never collide even though the file name is always doc plus the
        /// extension.
        /// </summary>
        public static string Make(string extension, int pageCount)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "doc" + extension);
            if (extension == ".pdf")
            {
                using (PdfDocument pdf = new PdfDocument())
                {
                    for (int k = 1; k <= pageCount; k++)
                    {
                        // Page k is 100 + k points wide, e.g. the third page is 103 points.
                        pdf.AddPage().Width = PdfSharp.Drawing.XUnit.FromPoint(100 + k);
                    }
                    pdf.Save(path);
                }
            }
            else
            {
                // Any extension other than .pdf is written as a multi-frame image; Magick.NET
                // picks the format from the extension, so .tif gives a TIFF of pageCount frames,
                // each 10 px high.
                using (MagickImageCollection images = new MagickImageCollection())
                {
                    for (int k = 1; k <= pageCount; k++)
                    {
                        images.Add(new MagickImage(MagickColors.White, (uint)(10 + k), 10));
                    }
                    images.Write(path);
                }
            }
            return path;
        }

        // the source pages (1-based) that a file holds
        public static List<int> Pages(Medium medium)
        {
            if (medium.FileName.EndsWith(".pdf"))
            {
                using (PdfDocument pdf = PdfReader.Open(medium.FileName, PdfDocumentOpenMode.Import))
                {
                    // Rounding removes floating-point drift in the stored width before subtracting
                    // 100, so a 103-point page reads back as 3.
                    return pdf.Pages.Cast<PdfPage>().Select(p => (int)Math.Round(p.Width.Point) - 100).ToList();
                }
            }
            // Any file not ending in .pdf is read as image frames; each frame's width less 10
            // gives its source page.
            using (MagickImageCollection images = new MagickImageCollection(medium.FileName))
            {
                return images.Select(p => (int)p.Width - 10).ToList();
            }
        }

        // a document of the file, with one line of recognised text a page
        public static WorkflowDocument Document(string path, params string[] pageTexts)
        {
            WorkflowDocument doc = new WorkflowDocument(Path.GetFileName(path), path);
            OcrResult ocr = new OcrResult() { MediaFileName = path };
            // OCR page indexes are 0-based, while Pages and the part strings are 1-based; with no
            // texts the OCR result has no pages.
            for (int i = 0; i < pageTexts.Length; i++)
            {
                ocr.Pages.Add(new OcrPage() { PageIndex = i, Text = pageTexts[i] });
            }
            // The OCR result is attached to the first medium only.
            doc.Media[0].OcrResults.Add(ocr);
            return doc;
        }

        public static List<ProgressMessage> Execute(SeparationSettings settings, bool ignoreErrorDocuments, params WorkflowDocument[] docs)
        {
            Messages messages = new Messages();
            // Separator reports through this Messages instance, so the returned list holds the
            // messages of this run only.
            new Separator(messages, 1, CancellationToken.None).Execute(new DocumentProcess(1, docs.ToList(), new Workflow() { IgnoreErrorDocuments = ignoreErrorDocuments }), settings, null);
            return messages.List;
        }

        // the pages of each file, e.g. "1,2 3,4 5"
        public static string Parts(IEnumerable<Medium> media)
        {
            // Pages of one file are joined by commas and files by spaces; a file with no pages
            // would leave an empty segment.
            return string.Join(" ", media.Select(m => string.Join(",", Pages(m))));
        }

        public static string ChildParts(WorkflowDocument doc)
        {
            // Single throws if any child has other than exactly one medium.
            return Parts(doc.Children.Select(c => c.Media.Single()));
        }
    }

    /// <summary>
    /// Stores each report synchronously and in order, unlike Progress&lt;T&gt;, which posts reports
    /// to a synchronisation context.
    /// </summary>
    public class Messages : IProgress<ProgressMessage>
    {
        public List<ProgressMessage> List { get; } = new List<ProgressMessage>();

        public void Report(ProgressMessage value)
        {
            List.Add(value);
        }
    }
}
