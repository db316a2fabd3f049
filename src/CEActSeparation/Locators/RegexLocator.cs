/*
 * Finds values by running one regular expression over the OCR text of the given documents. It
 * returns each match, tagged with its page index, that also passes the caller's value filter.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using System.Text.RegularExpressions;

namespace CEActSeparation.Locators
{
    [Serializable]
    public class RegexLocator : BaseLocator
    {
        public string Regex { get; set; }

        // an alternative for each match of Regex in the OCR text of the documents' pages
        public override List<IAlternative> Execute(IFieldPopulator pop, List<WorkflowDocument> documents, int processId, IProgress<ProgressMessage> progress, CancellationToken ct, bool allPages, string valueFilter, IDocumentProcess docProcess, bool firstOnly)
        {
            List<IAlternative> result = new List<IAlternative>();
            // Pages from all documents, media and OCR results are pooled and ordered by PageIndex
            // alone. OrderBy is stable, so pages with equal indices keep their document and media
            // order. Without allPages, only index 0 is read.
            foreach (OcrPage page in documents.SelectMany(d => d.Media).SelectMany(m => m.OcrResults).SelectMany(r => r.Pages).Where(p => allPages || p.PageIndex == 0).OrderBy(p => p.PageIndex))
            {
                ct.ThrowIfCancellationRequested();
                // A page with null text is searched as an empty string.
                foreach (Match match in System.Text.RegularExpressions.Regex.Matches(page.Text ?? "", Regex))
                {
                    // The filter is an unanchored IsMatch, so ".*" keeps every match, while
                    // "^\d+$" would keep only all-digit values.
                    if (System.Text.RegularExpressions.Regex.IsMatch(match.Value, valueFilter))
                    {
                        result.Add(new Alternative() { PageIndex = page.PageIndex, Value = match.Value });
                        if (firstOnly)
                        {
                            return result;
                        }
                    }
                }
            }
            return result;
        }
    }
}
