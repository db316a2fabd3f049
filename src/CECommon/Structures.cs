/*
 * In-memory model of a workflow run. A WorkflowDocument owns one or more media, each Medium owns
 * OCR results made of pages with text, and a document may gain child documents. SeparateMedia and
 * GenerateChildren build those children, either one per medium or one per SeparationData part.
 * DocumentProcess wraps the list of documents with a process id and the selected workflow, for use
 * by activities and locators.
 */
using CECommon.Interfaces;

namespace CECommon.Structures
{
    public class WorkflowDocument
    {
        /// <summary>
        /// A document starts with exactly one medium; further media are added to Media afterwards,
        /// as CERunner does.
        /// </summary>
        public WorkflowDocument(string name, Medium medium)
        {
            Name = name;
            Media.Add(medium);
        }

        public WorkflowDocument(string name, string fileName)
            : this(name, new Medium(fileName))
        {
        }

        public string Name { get; set; }
        public List<Medium> Media { get; } = new List<Medium>();
        public List<WorkflowDocument> Children { get; } = new List<WorkflowDocument>();
        public DocumentState DocumentState { get; } = new DocumentState();

        public void SeparateMedia()
        {
            foreach (Medium medium in Media)
            {
                // Each child is named by its medium's file name without the directory. The parent
                // keeps all its media and any earlier children.
                Children.Add(new WorkflowDocument(Path.GetFileName(medium.FileName), medium));
            }
        }

        /// <summary>
        /// With splitMediaOnly, the document's own media are replaced by the parts' media in part
        /// order and no child is added. Otherwise each part becomes a child and Media stays as it
        /// was, so three parts give three new children. Only each part's Medium is used here.
        /// </summary>
        public void GenerateChildren(List<SeparationData> parts, bool splitMediaOnly)
        {
            if (splitMediaOnly)
            {
                Media.Clear();
                Media.AddRange(parts.Select(p => p.Medium));
                return;
            }
            foreach (SeparationData part in parts)
            {
                Children.Add(new WorkflowDocument(Path.GetFileName(part.Medium.FileName), part.Medium));
            }
        }
    }

    public class Medium
    {
        public Medium(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; set; }
        public List<OcrResult> OcrResults { get; } = new List<OcrResult>();

        /// <summary>
        /// Lets string.Join print a medium as its file name.
        /// </summary>
        public override string ToString()
        {
            return FileName;
        }
    }

    public class OcrResult
    {
        public Guid ProfileId { get; set; }
        public string MediaFileName { get; set; }
        public string ResultType { get; set; }
        public List<OcrPage> Pages { get; } = new List<OcrPage>();
    }

    public class OcrPage
    {
        public int PageIndex { get; set; }
        public string Text { get; set; }
    }

    public class Alternative : IAlternative
    {
        public int PageIndex { get; set; }
        public string Value { get; set; }
    }

    public class SeparationData
    {
        public SeparationData(int pageFrom, int pageTo, Medium medium, bool removeFirstPage)
        {
            PageFrom = pageFrom;
            PageTo = pageTo;
            Medium = medium;
            RemoveFirstPage = removeFirstPage;
        }

        /// <summary>
        /// CERunner prints these two values as the page range of a part.
        /// </summary>
        public int PageFrom { get; set; }
        public int PageTo { get; set; }
        public Medium Medium { get; set; }
        public bool RemoveFirstPage { get; set; }
        public string SeparationValue { get; set; }
        public bool DocNoSeparator { get; set; }
    }

    public class DocumentState
    {
        public DocumentStates State { get; set; }
        public string Note { get; set; }

        public enum DocumentStates
        {
            Active,
            Ignored
        }
    }

    public class Workflow
    {
        public bool IgnoreErrorDocuments { get; set; }
    }

    public class DocumentProcess : IDocumentProcess
    {
        /// <summary>
        /// The caller's list is kept by reference, so documents added to it later show up in both
        /// export views.
        /// </summary>
        private List<WorkflowDocument> documents;

        public DocumentProcess(int processId, List<WorkflowDocument> documents, Workflow workflow)
        {
            ProcessId = processId;
            this.documents = documents;
            ISelectedWorkflow = workflow;
        }

        public int ProcessId { get; }
        /// <summary>
        /// Both export properties return the same list.
        /// </summary>
        public IEnumerable<WorkflowDocument> CurrentExportDocuments
        {
            get { return documents; }
        }
        public IEnumerable<WorkflowDocument> AllExportDocuments
        {
            get { return documents; }
        }
        public Workflow ISelectedWorkflow { get; }
    }
}
