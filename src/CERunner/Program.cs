/*
 * Loads an XML profile, registers the RegexLocator entries it contains in LocatorsCollection, then
 * loads and validates SeparationSettings. It then builds one WorkflowDocument per file argument.
 * Locators are registered before anything runs, so Guid lookups during the run can find them. In
 * test mode it prints the parts SeparatePages proposes for each document's first medium; otherwise
 * it runs Execute and prints each document's state, media and children. The exit code is 1 after
 * validation errors or an exception, and 0 otherwise.
 */
using CEActSeparation;
using CEActSeparation.Locators;
using CEActSeparation.Settings;
using CECommon;
using CECommon.Structures;
using System.Xml;

namespace CERunner
{
    // Runs the Separation activity on files: CERunner <profile.xml> [--test] <file>[+<file>...]...
    public class Program
    {
        public static int Main(string[] args)
        {
            XmlDocument profile = new XmlDocument();
            profile.Load(args[0]);
            // A missing or unparsable attribute leaves ignoreErrorDocuments false.
            bool.TryParse(profile.DocumentElement.GetAttribute("IgnoreErrorDocuments"), out bool ignoreErrorDocuments);
            foreach (XmlElement xn in profile.DocumentElement.SelectNodes("RegexLocator"))
            {
                // Each element's Id attribute and text become the locator's key and expression.
                // Passing asNew false keeps that key, and a repeated Id keeps only the first
                // element.
                LocatorsCollection.AddItemGlobal(new RegexLocator() { Id = Guid.Parse(xn.GetAttribute("Id")), Regex = xn.InnerText }, false);
            }
            SeparationSettings settings = new SeparationSettings();
            // The settings element is found by the settings type's full name, the same naming
            // BasePattern uses for its own elements.
            settings.LoadFromXml(profile.DocumentElement.SelectSingleNode(typeof(SeparationSettings).FullName), true);
            List<ValidateResult> errors = settings.Validate();
            foreach (ValidateResult error in errors)
            {
                Console.WriteLine(error.Message);
            }
            if (errors.Count > 0)
            {
                return 1;
            }

            List<WorkflowDocument> documents = new List<WorkflowDocument>();
            // The flag may appear anywhere after the profile path and is never read as a file.
            foreach (string arg in args.Skip(1).Where(a => a != "--test"))
            {
                // "a.pdf+b.pdf" gives one document named "a.pdf+b.pdf" whose media are a.pdf then
                // b.pdf. The first medium goes through the constructor because a document is
                // created with one medium.
                List<Medium> media = arg.Split('+').Select(ReadMedium).ToList();
                WorkflowDocument doc = new WorkflowDocument(arg, media[0]);
                doc.Media.AddRange(media.Skip(1));
                documents.Add(doc);
            }
            DocumentProcess docProcess = new DocumentProcess(1, documents, new Workflow() { IgnoreErrorDocuments = ignoreErrorDocuments });
            // Process id 1 matches the DocumentProcess above.
            Separator separator = new Separator(new ConsoleProgress(), 1, CancellationToken.None) { IsTest = args.Contains("--test") };
            try
            {
                if (separator.IsTest)
                {
                    foreach (WorkflowDocument doc in documents)
                    {
                        Console.WriteLine(doc.Name);
                        // Only the first medium is passed, and a null result prints no parts.
                        foreach (SeparationData part in separator.SeparatePages(doc, settings, doc.Media[0], docProcess) ?? new List<SeparationData>())
                        {
                            Console.WriteLine("  pages " + part.PageFrom + "-" + part.PageTo + ": " + part.Medium.FileName + " value: " + part.SeparationValue);
                        }
                    }
                    // Test mode returns before Execute, so documents are left unchanged and their
                    // states are not printed.
                    return 0;
                }
                separator.Execute(docProcess, settings, null);
            }
            catch (Exception ex)
            {
                // Any exception from the run ends the program with code 1 after printing only its
                // message.
                Console.WriteLine(ex.Message);
                return 1;
            }
            foreach (WorkflowDocument doc in documents)
            {
                Console.WriteLine(doc.Name + " [" + doc.DocumentState.State + "] " + doc.DocumentState.Note);
                Console.WriteLine("  media: " + string.Join(", ", doc.Media));
                foreach (WorkflowDocument child in doc.Children)
                {
                    Console.WriteLine("  child " + child.Name + ": " + string.Join(", ", child.Media));
                }
            }
            return 0;
        }

        // the lines of <file>.txt, where there is one, stand for the recognised text of the file's pages
        private static Medium ReadMedium(string fileName)
        {
            Medium medium = new Medium(fileName);
            // Without a text file, the medium has no OCR results, so RegexLocator finds nothing on
            // it.
            if (File.Exists(fileName + ".txt"))
            {
                OcrResult ocr = new OcrResult() { MediaFileName = fileName };
                string[] lines = File.ReadAllLines(fileName + ".txt");
                // Line i becomes page index i, so the first line is page 0, the only page read
                // when a locator runs without allPages.
                for (int i = 0; i < lines.Length; i++)
                {
                    ocr.Pages.Add(new OcrPage() { PageIndex = i, Text = lines[i] });
                }
                medium.OcrResults.Add(ocr);
            }
            return medium;
        }
    }

    // reports at once: Progress<T> would post the messages later
    public class ConsoleProgress : IProgress<ProgressMessage>
    {
        public void Report(ProgressMessage value)
        {
            Console.WriteLine(value.Type + ": " + value.Message);
        }
    }
}
