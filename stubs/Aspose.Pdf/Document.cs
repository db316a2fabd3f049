// Stand-in for Aspose.PDF, which needs a paid licence: only the members that Separator calls
// (open, copy pages in, delete pages, save), done on PDFsharp.
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Aspose.Pdf
{
    public class Document : IDisposable
    {
        private PdfDocument pdf;

        public Document()
        {
            pdf = new PdfDocument();
            Pages = new PageCollection(pdf);
        }

        public Document(string fileName)
        {
            pdf = PdfReader.Open(fileName, PdfDocumentOpenMode.Import);
            Pages = new PageCollection(pdf);
        }

        public PageCollection Pages { get; }

        public void Save(string fileName)
        {
            pdf.Save(fileName);
        }

        public void Dispose()
        {
            pdf.Dispose();
        }
    }

    public class PageCollection
    {
        private PdfDocument pdf;

        internal PageCollection(PdfDocument pdf)
        {
            this.pdf = pdf;
        }

        public int Count
        {
            get { return pdf.PageCount; }
        }

        // 1-based, as Aspose's
        public Page this[int index]
        {
            get { return new Page(pdf.Pages[index - 1]); }
        }

        public void Add(Page page)
        {
            pdf.AddPage(page.PdfPage);
        }

        public void Delete(int index)
        {
            pdf.Pages.RemoveAt(index - 1);
        }
    }

    public class Page : IDisposable
    {
        internal Page(PdfPage pdfPage)
        {
            PdfPage = pdfPage;
        }

        internal PdfPage PdfPage { get; }

        // the PDFsharp page belongs to its document, which releases it
        public void Dispose()
        {
        }
    }
}
