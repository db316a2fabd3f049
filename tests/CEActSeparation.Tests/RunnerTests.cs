/*
 * Runs the command-line runner end to end. It writes a four-page PDF, a text file of page texts
 * beside it and a profile XML holding a regex locator and the separation settings. It then calls
 * Main with the profile and the PDF while capturing console output, and reads each child from
 * lines of the form "  child <name>: <path>".
 */
using CEActSeparation.Settings;
using CECommon.Structures;
using System.Xml;
using Xunit;

namespace CEActSeparation.Tests
{
    public class RunnerTests
    {
        [Fact]
        public void RunnerSeparatesTheFilesOfItsArguments()
        {
            string pdf = Files.Make(".pdf", 4);
            // The page texts come from this file beside the PDF; Invoice on pages 1 and 3 gives
            // the parts 1,2 and 3,4.
            File.WriteAllLines(pdf + ".txt", new[] { "Invoice 1", "b", "Invoice 2", "d" });
            Guid locatorId = Guid.NewGuid();
            SeparationSettings settings = new SeparationSettings() { SeparationType = SeparationTypes.Locator };
            ((SeparationTypeLocator)settings.SeparationTypeObject).LocatorId = locatorId;
            XmlDocument profile = new XmlDocument();
            // The profile defines the locator under the same id the settings refer to.
            profile.LoadXml("<Profile IgnoreErrorDocuments=\"false\"><RegexLocator Id=\"" + locatorId + "\">Invoice \\d</RegexLocator></Profile>");
            profile.DocumentElement.AppendChild(settings.SaveToXml(profile));
            string profileFile = pdf + ".xml";
            profile.Save(profileFile);
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);

            int exitCode = CERunner.Program.Main(new[] { profileFile, pdf });

            // Console.Out is process-wide, so it is put back before the assertions.
            Console.SetOut(console);
            Assert.Equal(0, exitCode);
            List<string> children = output.ToString().Split(Environment.NewLine).Where(l => l.StartsWith("  child ")).ToList();
            Assert.Equal(new[] { "  child doc_sep1.pdf", "  child doc_sep2.pdf" }, children.Select(l => l.Split(':')[0]));
            // The path after ": " in each child line is reopened to check which pages it holds.
            Assert.Equal("1,2 3,4", Files.Parts(children.Select(l => new Medium(l.Split(": ")[1]))));
        }
    }
}
