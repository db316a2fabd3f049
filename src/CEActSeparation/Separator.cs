/*
 * Splits each export document into parts, by its media or by its pages, and writes each page range
 * of a PDF or TIF to a new file beside the source. Execute picks the mode and calls SeparatePages,
 * which routes by extension to SeparatePdf (Aspose.Pdf) or SeparateTif (Magick.NET). Both first
 * find separator pages, from a locator, from a pattern run against one-page temp files, or from a
 * fixed page list. They then shift or double the separators by SeparationPosition and walk the
 * pages, closing a part at each separator and once more at the end. The SeparationData list goes
 * to GenerateChildren, or back to the caller when IsTest is set.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CEActSeparation.Settings;
using Aspose.Pdf;
using System.Threading;
using CECommon.Matchers;
using CEActSeparation.Locators;
using ImageMagick;
using CECommon.Utilities;
using System.Collections.Concurrent;

namespace CEActSeparation
{
    /// <summary>
    /// Keeps no per-document state between calls: the counters, separator lists and open page
    /// collections all live inside SeparateTif and SeparatePdf, so one instance can run Execute
    /// more than once.
    /// </summary>
    public class Separator : IActivity, IDisposable
    {
        /// <summary>
        /// Sink for every log, warning and error message written during separation.
        /// </summary>
        private IProgress<ProgressMessage> progress;
        /// <summary>
        /// Process id attached to the messages this class reports, apart from the error in Execute,
        /// which uses docProcess.ProcessId.
        /// </summary>
        private int processId;
        /// <summary>
        /// Passed on to the locator and pattern calls. The pattern loops also check it once per
        /// page, so a cancel stops a Complex scan between pages.
        /// </summary>
        private CancellationToken ct;
        public Separator(IProgress<ProgressMessage> progress, int processId, CancellationToken ct)
        {
            this.progress = progress;
            this.processId = processId;
            this.ct = ct;
        }
        /// <summary>
        /// When true, SeparatePages returns the SeparationData list and does not call
        /// GenerateChildren, so the caller sees the split without the document gaining children.
        /// The part files are still written to disk.
        /// </summary>
        public bool IsTest { get; set; } = false;
        /// <summary>
        /// Handles every document in CurrentExportDocuments in order and returns true whenever no
        /// exception escapes. Media mode splits documents with several media and leaves
        /// single-medium ones alone. Page mode needs exactly one medium. A page-mode failure on one
        /// document either marks that document Ignored or stops the whole run, depending on the
        /// workflow setting.
        /// </summary>
        public bool Execute(IDocumentProcess docProcess, CECommon.Settings.SettingsProfile baseSettings, IFieldPopulator pop)
        {
            // The cast uses as, so a profile of another type leaves settings null and the next
            // line throws a NullReferenceException.
            SeparationSettings settings = baseSettings as SeparationSettings;
            foreach (WorkflowDocument doc in docProcess.CurrentExportDocuments)
            {
                // Media separation is handed entirely to the document. A document with zero or one
                // medium has nothing to split and passes through unchanged.
                if (settings.SeparationType == SeparationTypes.Media)
                {
                    if (doc.Media.Count > 1)
                    {
                        doc.SeparateMedia();
                    }
                }
                else
                {
                    // This check sits outside the try, so a multi-media document in page mode
                    // always throws, even when the workflow ignores error documents.
                    if (doc.Media.Count > 1)
                    {
                        throw new Exception("Page Separation is not supported for documents with multiple media. Please merge media first.");
                    }
                    try
                    {
                        // Only the first medium is separated. With the check above it is the only
                        // one.
                        SeparatePages(doc, settings, doc.Media.FirstOrDefault(), docProcess);
                    }
                    catch (Exception ex)
                    {
                        // The error is swallowed only when IgnoreErrorDocuments is set and at
                        // least one other document exists in AllExportDocuments. A failing
                        // document that is alone in the run is rethrown, so the run never
                        // continues with no usable document.
                        if (docProcess.ISelectedWorkflow.IgnoreErrorDocuments)
                        {
                            // Any compares by reference, so this asks whether the list holds any
                            // document other than this one. For example, a one-document run
                            // rethrows here.
                            if (docProcess.AllExportDocuments.Any(p => p != doc))
                            {
                                doc.DocumentState.State = DocumentState.DocumentStates.Ignored;
                                doc.DocumentState.Note = ex.Message;
                                progress.Report(new ProgressMessage("Error processing file: " + doc.Media[0].FileName + ". File will be ignored from further processing. Message: " + ex.Message, docProcess.ProcessId, ProgressTypes.Error));
                            }
                            else
                            {
                                throw;
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            // Returned even when documents were marked Ignored. Callers learn about those through
            // the document state and the error message.
            return true;
        }
        /// <summary>
        /// Dispatches on the lower-cased extension of srcFile. PDF and TIF are split. PNG and JPEG
        /// are accepted but left as they are. Any other extension throws. The return value is the
        /// part list only in test mode; otherwise it is null and the parts are attached to doc
        /// through GenerateChildren.
        /// </summary>
        public List<SeparationData> SeparatePages(WorkflowDocument doc, SeparationSettings settings, Medium srcFile, IDocumentProcess docProcess)
        {
            switch (Path.GetExtension(srcFile.FileName).ToLower())
            {
                case ".pdf":
                    {
                        // Outside test mode the parts become the document's children, together
                        // with the IsSplitMediaOnly flag.
                        if (!IsTest)
                        {
                            doc.GenerateChildren(SeparatePdf(srcFile, settings, doc, docProcess), settings.IsSplitMediaOnly);
                        }
                        else
                        {
                            return SeparatePdf(srcFile, settings, doc, docProcess);
                        }
                    }
                    break;
                case ".tiff":
                case ".tif":
                    {
                        if (IsTest)
                        {
                            return SeparateTif(srcFile, settings, doc, docProcess);
                        }
                        else
                        {
                            doc.GenerateChildren(SeparateTif(srcFile, settings, doc, docProcess), settings.IsSplitMediaOnly);
                        }
                    }
                    break;
                // Single-image formats return null without splitting, and no children are
                // generated for them.
                case ".png":
                case ".jpg":
                case ".jpeg":
                    {
                        return null;
                    }
                // Matches on the extension only, so a ".TIFF" file is accepted through ToLower but
                // a ".tiff.bak" is not.
                default:
                    throw new Exception("Only PDF and TIF files can be separated");
            }
            // Reached after a PDF or TIF has been split outside test mode.
            return null;
        }
        /// <summary>
        /// Splits a multi-frame TIF into TIF parts named &lt;name&gt;_sepN.tif next to the source.
        /// Separator frame indexes are zero-based. pageCount runs one-based alongside the frame
        /// loop, and pageFrom is the one-based first page of the part being collected. Returns one
        /// SeparationData per written part, holding zero-based start and end indexes. The list is
        /// empty when no separator is found and the type is not Fixed.
        /// </summary>
        private List<SeparationData> SeparateTif(Medium srcFile, SeparationSettings settings, WorkflowDocument mainDoc, IDocumentProcess docProcess)
        {
            List<SeparationData> toReturn = new List<SeparationData>();
            // One-based number of the frame being visited in the second loop, so pageCount - 1
            // equals the frame index.
            int pageCount = 1;
            // Suffix counter for the output files. It is raised before the empty-part check, so a
            // skipped empty part still uses up a number.
            int splitCount = 0;
            // One-based first page of the part being collected. pageFrom - 1 becomes the
            // SeparationData start index.
            int pageFrom = 1;
            List<IAlternative> separators = new List<IAlternative>();
            switch (settings.SeparationType)
            {
                case SeparationTypes.Locator:
                    {
                        SeparationTypeLocator locatorSettings = settings.SeparationTypeObject as SeparationTypeLocator;
                        // The locator runs against a throwaway document that wraps the source
                        // medium, so it searches the same file and its existing OCR results.
                        WorkflowDocument doc = new WorkflowDocument(Path.GetFileName(srcFile.FileName), srcFile);
                        List<IAlternative> loc = locatorSettings.Locator.Execute(null, new List<WorkflowDocument>() { doc }, processId, progress, ct, true, ".*", docProcess, false);
                        if (loc != null)
                        {
                            // Keeps only the first hit per page, so each page holds at most one
                            // separator. GroupBy keeps groups in the order their first hit
                            // appears, and that order is the one the value-change filter below
                            // uses.
                            separators = loc.GroupBy(p => p.PageIndex).Select(g => g.First()).ToList();
                        }
                        // Collapses runs of equal values into their first hit. For example, hits A
                        // on page 0, A on 2, B on 3 and A on 5 keep pages 0, 3 and 5. The
                        // comparison is made against the last kept item in list order, not in page
                        // order.
                        if (locatorSettings.SeparateOnValueChange)
                        {
                            var newlist = new List<IAlternative>();
                            foreach (var item in separators)
                            {
                                if (!newlist.Any() || !item.Value.Equals(newlist.Last().Value))
                                {
                                    newlist.Add(item);
                                }
                            }
                            separators = newlist;
                        }
                    }
                    break;
                case SeparationTypes.Complex:
                    {
                        SeparationTypePattern patternSettings = settings.SeparationTypeObject as SeparationTypePattern;
                        // The temp path is built from the medium's string form. Each frame
                        // overwrites the same file, and the file is deleted after the loop.
                        string tmpFile = srcFile + "_tmp.tif";
                        var ocrResults = new List<OcrResult>();
                        // All frames are read once here. The separation stage below reads the file
                        // again.
                        using (MagickImageCollection images = new MagickImageCollection())
                        {
                            images.Read(srcFile.FileName);
                            for (int i = 0; i < images.Count; i++)
                            {
                                // Cancels between frames, before the next temp file is written.
                                ct.ThrowIfCancellationRequested();
                                // Each frame is saved as its own one-frame TIF, so the pattern
                                // only sees that page.
                                images[i].Write(tmpFile);
                                // The pattern runs on this wrapper document, and its only child
                                // carries the single frame and the OCR data copied in below.
                                // First() and Last() on Children both refer to that one child.
                                WorkflowDocument doc = new WorkflowDocument(Path.GetFileName(tmpFile), tmpFile);
                                doc.Children.Add(new WorkflowDocument(Path.GetFileName(tmpFile), tmpFile));
                                // Reuses OCR already on the source: for each profile, the page for
                                // frame i is attached to the child so the pattern can match
                                // without OCR being rerun.
                                foreach (OcrResult result in srcFile.OcrResults)
                                {
                                    OcrPage page = result.Pages.FirstOrDefault(p => p.PageIndex == i);
                                    if (page != null)
                                    {
                                        // The page is re-indexed to 0 because the temp file has a
                                        // single page. The new result holds this same page object,
                                        // and the merge loop below sets it back to i.
                                        page.PageIndex = 0;
                                        OcrResult res = new OcrResult() { ProfileId = result.ProfileId };
                                        res.Pages.Add(page);
                                        res.ResultType = result.ResultType;
                                        doc.Children.Last().Media[0].OcrResults.Add(res);
                                    }
                                }
                                // A match marks frame i as a separator. The alternative carries
                                // only the page index, so Locator-style values are absent in
                                // Complex mode.
                                if (patternSettings.Pattern.IsMatch(doc, true, progress, ct, settings.ProjectId, docProcess, true))
                                {
                                    separators.Add(new Alternative() { PageIndex = i });
                                }
                                //add result to new doc
                                foreach (OcrResult res in doc.Children.First().Media[0].OcrResults)
                                {
                                    // Whatever OCR results the child holds after matching are
                                    // mapped back to frame i and collected per ProfileId. The
                                    // first result seen for a profile becomes the collector for
                                    // that profile's later pages.
                                    res.Pages.First().PageIndex = i;
                                    OcrResult r = ocrResults.FirstOrDefault(p => p.ProfileId.Equals(res.ProfileId));
                                    if (r != null)
                                    {
                                        r.Pages.Add(res.Pages.First());
                                    }
                                    else
                                    {
                                        ocrResults.Add(res);
                                    }
                                }
                            }
                        }
                        // Merges the collected pages into the source medium, so later steps can
                        // reuse OCR made during matching.
                        UpdateOcrResults(srcFile, mainDoc, ocrResults);

                        // Runs only after the image collection is disposed, once every frame has
                        // been written and matched.
                        File.Delete(tmpFile);
                    }
                    break;
            }
            // Applies the position rule and then falls through to the shared Before stage, which
            // cuts a part at every separator index.
            switch (settings.SeparationPosition)
            {
                case SeparationPositions.After:
                    // After: each separator moves to the following page, so the separator page
                    // ends its part instead of starting one. A separator on the last frame moves
                    // past the end and never matches, so no empty trailing part is produced.
                    separators.ForEach(p => p.PageIndex += 1);
                    goto case SeparationPositions.Before;
                case SeparationPositions.Both:
                    // Both: each separator is followed by an extra empty-valued separator on the
                    // next page, so the separator page becomes a part of its own. For example, a
                    // hit on page 2 yields cuts at 2 and 3, and page 2 alone forms one part. When
                    // two entries share a page, the lookup below uses the earlier one.
                    var newlist = new List<IAlternative>();
                    foreach (var item in separators)
                    {
                        newlist.Add(item);
                        newlist.Add(new Alternative() { Value = "", PageIndex = item.PageIndex + 1 });
                    }
                    separators = newlist;
                    goto case SeparationPositions.Before;
                case SeparationPositions.Before:
                    {
                        //separators or fixed sep type
                        if (separators.Count > 0 || settings.SeparationType == SeparationTypes.Fixed)
                        {
                            // With no separators and a non-Fixed type nothing is read or written,
                            // and an empty list comes back. The first switch has no Fixed case, so
                            // for Fixed this count is always 0 and the cuts come from
                            // customSeparationPages.
                            progress.Report(new ProgressMessage("Separators found: " + separators.Count, processId, ProgressTypes.Log));
                            using (MagickImageCollection images = new MagickImageCollection())
                            {
                                // The file is read again rather than reusing the frames from the
                                // pattern stage, which are disposed by then.
                                images.Read(srcFile.FileName);
                                // Collects the frames of the current part. After each write it is
                                // disposed and replaced by a fresh collection.
                                var separatedCollection = new MagickImageCollection();
                                // Separator that opened the current part. Its Value becomes the
                                // part's SeparationValue, and it stays null until the first
                                // separator is met.
                                IAlternative currentSep = null;
                                List<int> customSeparationPages = null;
                                if (settings.SeparationTypeObject is SeparationTypeFixed fsSettings)
                                {
                                    // One-based page numbers at which a new part starts, built
                                    // from the fixed settings and the frame count. The Locator and
                                    // Complex paths leave this null.
                                    customSeparationPages = ProcessPagesGenerator.GenerateProcessPages(fsSettings.SeparationPages, images.Count, fsSettings.Step);
                                }
                                // Frames are visited in order, and a part is closed before the
                                // frame that starts the next one is added, except in Fixed mode,
                                // which closes after adding.
                                for (int i = 0; i < images.Count; i++)
                                {
                                    var page = images[i];
                                    switch (settings.SeparationType)
                                    {
                                        case SeparationTypes.Fixed:
                                            {
                                                separatedCollection.Add(page);
                                                // i + 2 is the one-based number of the next frame. A
                                                // part is closed after frame i when the next frame
                                                // starts a new part. For example, with a start at 4,
                                                // frame index 2 closes the part holding indexes 0 to
                                                // 2. A start at 1 never matches, since i is never
                                                // -1.
                                                int pix = customSeparationPages.IndexOf(i + 2);
                                                if (pix >= 0)
                                                {
                                                    if (currentSep == null)
                                                    {
                                                        currentSep = new Alternative();
                                                    }
                                                    // In Fixed mode the first frame of every part is
                                                    // dropped, with no check for a detected separator. A
                                                    // one-frame part therefore becomes empty and falls
                                                    // to the empty-media handling.
                                                    if (settings.RemoveFirstPageSeparator)
                                                    {
                                                        separatedCollection.RemoveAt(0);
                                                    }
                                                    // Replaces the file name within the full path. For
                                                    // example, C:\in\scan.tif becomes
                                                    // C:\in\scan_sep1.tif, then scan_sep2.tif, and so
                                                    // on.
                                                    var newFile = new Medium(srcFile.FileName.Replace(Path.GetFileName(srcFile.FileName), Path.GetFileNameWithoutExtension(srcFile.FileName) + "_sep" + (++splitCount).ToString() + ".tif"));
                                                    progress.Report(new ProgressMessage("Separating at page " + pageFrom + ": " + Path.GetFileName(newFile.FileName), processId, ProgressTypes.Log));
                                                    // Only RemoveDocument (warn) and ThrowError (abort
                                                    // the document) are handled. With any other setting
                                                    // an empty part is skipped without a message.
                                                    if (!separatedCollection.Any())
                                                    {
                                                        switch (settings.EmptyMediaHandling)
                                                        {
                                                            case EmptyMediaHandling.RemoveDocument:
                                                                progress.Report(new ProgressMessage("Document separated at page " + pageFrom + ": " + Path.GetFileName(newFile.FileName) + " contains no pages and will be ignored", processId, ProgressTypes.Warning));
                                                                break;
                                                            case EmptyMediaHandling.ThrowError:
                                                                throw new Exception("Document separated at page " + pageFrom + ": " + Path.GetFileName(newFile.FileName) + " contains no pages");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        separatedCollection.Write(newFile.FileName);
                                                        // The end index is the next part's start page minus
                                                        // 2, which is the zero-based index of frame i. In
                                                        // the example above, start 4 gives end 2.
                                                        toReturn.Add(new SeparationData(pageFrom - 1, customSeparationPages[pix] - 2, newFile, settings.RemoveFirstPageSeparator));
                                                    }
                                                    separatedCollection.Dispose();
                                                    separatedCollection = new MagickImageCollection();
                                                    // pageCount has not yet been raised for frame i, so
                                                    // pageCount + 1 is the one-based number of the next
                                                    // frame, where the next part begins.
                                                    pageFrom = pageCount + 1;
                                                }
                                                pageCount++;
                                                break;
                                            }
                                        case SeparationTypes.Locator:
                                        case SeparationTypes.Complex:
                                            {
                                                // pageCount - 1 equals i here, so this finds the
                                                // separator, if any, on the current frame.
                                                var currentIsSep = separators.FirstOrDefault(p => p.PageIndex == (pageCount - 1));
                                                if (currentIsSep != null)
                                                {
                                                    // For index 0 the part is still empty, so nothing is
                                                    // flushed and the assignment at the end sets
                                                    // currentSep anyway. This branch matters for After
                                                    // with index 1, a hit on the first frame shifted
                                                    // forward: frame 0 is flushed as a part carrying
                                                    // that separator, including its value and the
                                                    // first-frame removal.
                                                    if (currentIsSep.PageIndex == 0 || (settings.SeparationPosition == SeparationPositions.After && currentIsSep.PageIndex == 1))
                                                    {
                                                        currentSep = currentIsSep;
                                                    }

                                                    // A separator closes the part collected so far,
                                                    // which covers pageFrom through the previous frame.
                                                    // The separator frame itself is added afterwards and
                                                    // opens the next part.
                                                    if (separatedCollection.Count > 0)
                                                    {
                                                        bool isNewPart = true;
                                                        // Drops the part's first frame when the part was
                                                        // opened by a separator, treating that frame as the
                                                        // separator sheet. DocNoSeparator then records
                                                        // false. The part before the first separator keeps
                                                        // all its frames.
                                                        if (settings.RemoveFirstPageSeparator)
                                                        {
                                                            if (currentSep != null || settings.SeparationType == SeparationTypes.Fixed)
                                                            {
                                                                separatedCollection.RemoveAt(0);
                                                                isNewPart = false;
                                                            }
                                                        }
                                                        // Part before the first separator: it gets a blank
                                                        // alternative so currentSep.Value can be read, and
                                                        // it is marked as having no separator page.
                                                        if (currentSep == null)
                                                        {
                                                            currentSep = new Alternative();
                                                            isNewPart = true;
                                                        }
                                                        var newFile = new Medium(srcFile.FileName.Replace(Path.GetFileName(srcFile.FileName), Path.GetFileNameWithoutExtension(srcFile.FileName) + "_sep" + (++splitCount).ToString() + ".tif"));
                                                        progress.Report(new ProgressMessage("Separating at page " + pageFrom + ": " + Path.GetFileName(newFile.FileName), processId, ProgressTypes.Log));
                                                        if (!separatedCollection.Any())
                                                        {
                                                            switch (settings.EmptyMediaHandling)
                                                            {
                                                                case EmptyMediaHandling.RemoveDocument:
                                                                    progress.Report(new ProgressMessage("Document separated at page " + pageFrom + ": " + Path.GetFileName(newFile.FileName) + " contains no pages and will be ignored", processId, ProgressTypes.Warning));
                                                                    break;
                                                                case EmptyMediaHandling.ThrowError:
                                                                    throw new Exception("Document separated at page " + pageFrom + ": " + Path.GetFileName(newFile.FileName) + " contains no pages");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            separatedCollection.Write(newFile.FileName);
                                                            // Ends at the frame before the new separator. For
                                                            // example, with separators on 2 and 4, the parts are
                                                            // 0 to 1, 2 to 3 and 4 to the end, and each part
                                                            // takes the Value of the separator that opened it.
                                                            toReturn.Add(new SeparationData(pageFrom - 1, currentIsSep.PageIndex - 1, newFile, settings.RemoveFirstPageSeparator) { SeparationValue = currentSep.Value, DocNoSeparator = isNewPart });
                                                        }
                                                        separatedCollection.Dispose();
                                                        separatedCollection = new MagickImageCollection();
                                                        // The current frame opens the next part, and
                                                        // pageCount is its one-based number.
                                                        pageFrom = pageCount;
                                                    }
                                                    // Runs whether or not a part was flushed, so the
                                                    // next part always carries the separator found on
                                                    // this frame.
                                                    currentSep = currentIsSep;
                                                }
                                                separatedCollection.Add(page);
                                                pageCount++;
                                                break;
                                            }
                                        default:
                                            throw new Exception("Unknown separation type: " + settings.SeparationType.ToString());
                                    }
                                }
                                // Flushes the last part, which runs from pageFrom to the final
                                // frame. It is never empty before the optional first-frame
                                // removal.
                                if (separatedCollection.Count > 0)
                                {
                                    bool isNewPart = true;
                                    if (settings.RemoveFirstPageSeparator)
                                    {
                                        if (currentSep != null || settings.SeparationType == SeparationTypes.Fixed)
                                        {
                                            separatedCollection.RemoveAt(0);
                                            isNewPart = false;
                                        }
                                    }
                                    var newFile = new Medium(srcFile.FileName.Replace(Path.GetFileName(srcFile.FileName), Path.GetFileNameWithoutExtension(srcFile.FileName) + "_sep" + (++splitCount).ToString() + ".tif"));
                                    progress.Report(new ProgressMessage("Separating at page " + pageFrom + ": " + Path.GetFileName(newFile.FileName), processId, ProgressTypes.Log));
                                    if (!separatedCollection.Any())
                                    {
                                        switch (settings.EmptyMediaHandling)
                                        {
                                            case EmptyMediaHandling.RemoveDocument:
                                                progress.Report(new ProgressMessage("Document separated at page " + pageFrom + ": " + Path.GetFileName(newFile.FileName) + " contains no pages and will be ignored", processId, ProgressTypes.Warning));
                                                break;
                                            case EmptyMediaHandling.ThrowError:
                                                throw new Exception("Document separated at page " + pageFrom + ": " + Path.GetFileName(newFile.FileName) + " contains no pages");
                                        }
                                    }
                                    else
                                    {
                                        separatedCollection.Write(newFile.FileName);
                                        // currentSep may still be null in Fixed mode, so the value
                                        // uses ?. and is null there.
                                        toReturn.Add(new SeparationData(pageFrom - 1, images.Count - 1, newFile, settings.RemoveFirstPageSeparator) { SeparationValue = currentSep?.Value, DocNoSeparator = isNewPart });
                                    }
                                    separatedCollection.Dispose();
                                }
                            }
                        }
                        // Also reached with an empty list when no separators were found.
                        return toReturn;
                    }
                default:
                    // Reached only for a SeparationPosition outside After, Both and Before, before
                    // any part is written.
                    throw new Exception("Unhandled separation position: " + settings.SeparationPosition.ToString());
            }
        }
        /// <summary>
        /// Same flow as SeparateTif, built on Aspose.Pdf. Pages are one-based in Pages and Delete,
        /// and are turned into zero-based indexes for separators, OCR pages and SeparationData.
        /// Parts are saved as &lt;name&gt;_sepN.pdf next to the source.
        /// </summary>
        private List<SeparationData> SeparatePdf(Medium srcFile, SeparationSettings settings, WorkflowDocument mainDoc, IDocumentProcess docProcess)
        {
            List<SeparationData> toReturn = new List<SeparationData>();
            int pageCount = 1;
            int splitCount = 0;
            int pageFrom = 1;
            List<IAlternative> separators = new List<IAlternative>();
            switch (settings.SeparationType)
            {
                case SeparationTypes.Locator:
                    {
                        SeparationTypeLocator locatorSettings = settings.SeparationTypeObject as SeparationTypeLocator;
                        WorkflowDocument doc = new WorkflowDocument(Path.GetFileName(srcFile.FileName), srcFile);
                        List<IAlternative> loc = locatorSettings.Locator.Execute(null, new List<WorkflowDocument>() { doc }, processId, progress, ct, true, ".*", docProcess, false);
                        if (loc != null)
                        {
                            separators = loc.GroupBy(p => p.PageIndex).Select(g => g.First()).ToList();
                        }
                        if(locatorSettings.SeparateOnValueChange)
                        {
                            var newlist = new List<IAlternative>();
                            foreach (var item in separators)
                            {
                                if(!newlist.Any() || !item.Value.Equals(newlist.Last().Value))
                                {
                                    newlist.Add(item);
                                }
                            }
                            separators = newlist;
                        }
                    }
                    break;
                case SeparationTypes.Complex:
                    {
                        SeparationTypePattern patternSettings = settings.SeparationTypeObject as SeparationTypePattern;
                        // Unlike the TIF path, this temp name is built from FileName. Each page
                        // overwrites the same file, and the file is deleted after the loop.
                        string tmpFile = srcFile.FileName + "_tmp.pdf";
                        var ocrResults = new List<OcrResult>();
                        using (Document pdfDocument = new Document(srcFile.FileName))
                        {
                            // Aspose page collections are one-based, so page i is index i - 1
                            // everywhere else in this method.
                            for (int i = 1; i <= pdfDocument.Pages.Count; i++)
                            {
                                ct.ThrowIfCancellationRequested();
                                using (Document dsPdf = new Document())
                                {
                                    // Builds a one-page document from page i and saves it, so the
                                    // pattern only sees that page.
                                    dsPdf.Pages.Add(pdfDocument.Pages[i]);
                                    dsPdf.Save(tmpFile);
                                    WorkflowDocument doc = new WorkflowDocument(Path.GetFileName(tmpFile), tmpFile);
                                    doc.Children.Add(new WorkflowDocument(Path.GetFileName(tmpFile), tmpFile));
                                    foreach (OcrResult result in srcFile.OcrResults)
                                    {
                                        // Source OCR pages are zero-based, hence i - 1. The copied
                                        // result also points at the temp file through
                                        // MediaFileName.
                                        OcrPage page = result.Pages.FirstOrDefault(p => p.PageIndex == (i - 1));
                                        if (page != null)
                                        {
                                            page.PageIndex = 0;
                                            OcrResult res = new OcrResult() { MediaFileName = tmpFile, ProfileId = result.ProfileId };
                                            res.Pages.Add(page);
                                            res.ResultType = result.ResultType;
                                            doc.Children.Last().Media[0].OcrResults.Add(res);
                                        }
                                    }
                                    if (patternSettings.Pattern.IsMatch(doc, true, progress, ct, settings.ProjectId, docProcess, true))
                                    {
                                        // Separator indexes are zero-based, matching the TIF path
                                        // and the lookup in the second stage.
                                        separators.Add(new Alternative() { PageIndex = i - 1 });
                                    }
                                    //add result to new doc
                                    foreach (OcrResult res in doc.Children.First().Media[0].OcrResults)
                                    {
                                        // Puts the page back at its zero-based index in the source
                                        // before collecting it per ProfileId, as in the TIF path.
                                        res.Pages.First().PageIndex = i - 1;
                                        OcrResult r = ocrResults.FirstOrDefault(p => p.ProfileId.Equals(res.ProfileId));
                                        if (r != null)
                                        {
                                            r.Pages.Add(res.Pages.First());
                                        }
                                        else
                                        {
                                            ocrResults.Add(res);
                                        }
                                    }
                                }
                            }
                        }
                        // Runs after the source document is disposed, and before the temp file is
                        // removed.
                        UpdateOcrResults(srcFile, mainDoc, ocrResults);

                        File.Delete(tmpFile);
                    }
                    break;
            }

            switch (settings.SeparationPosition)
            {
                case SeparationPositions.After:
                    // Same shift as for TIF: the separator page ends its part, and a hit on the
                    // last page moves past the end.
                    separators.ForEach(p => p.PageIndex += 1);
                    goto case SeparationPositions.Before;
                case SeparationPositions.Both:
                    var newlist = new List<IAlternative>();
                    foreach (var item in separators)
                    {
                        newlist.Add(item);
                        // Same doubling as for TIF: the separator page becomes a single-page part,
                        // and the following pages take an empty value.
                        newlist.Add(new Alternative() { Value = "", PageIndex = item.PageIndex + 1 });
                    }
                    separators = newlist;
                    goto case SeparationPositions.Before;
                case SeparationPositions.Before:
                    {
                        //separators or fixed sep type
                        if (separators.Count > 0 || settings.SeparationType == SeparationTypes.Fixed)
                        {
                            // With no separators and a non-Fixed type the method returns an empty
                            // list without opening the file again.
                            progress.Report(new ProgressMessage("Separators found: " + separators.Count, processId, ProgressTypes.Log));
                            using (Document pdfDocument = new Document(srcFile.FileName))
                            {
                                Document separatedPdfDocument = new Document();
                                IAlternative currentSep = null;
                                List<int> customSeparationPages = null;
                                if (settings.SeparationTypeObject is SeparationTypeFixed fsSettings)
                                {
                                    // Start pages are generated from the PDF page count. The
                                    // lookup below treats them as one-based page numbers.
                                    customSeparationPages = ProcessPagesGenerator.GenerateProcessPages(fsSettings.SeparationPages, pdfDocument.Pages.Count, fsSettings.Step);
                                }
                                for (int i = 1; i <= pdfDocument.Pages.Count; i++)
                                {
                                    // Each page is disposed when its iteration ends, after it has
                                    // been added to the current part.
                                    using (Page page = pdfDocument.Pages[i])
                                    {
                                        switch (settings.SeparationType)
                                        {
                                            case SeparationTypes.Fixed:
                                                {
                                                    separatedPdfDocument.Pages.Add(page);
                                                    // i is one-based here, so i + 1 is the next page
                                                    // number. This matches i + 2 in the zero-based TIF
                                                    // loop.
                                                    int pix = customSeparationPages.IndexOf(i + 1);
                                                    if (pix >= 0)
                                                    {
                                                        if (settings.RemoveFirstPageSeparator)
                                                        {
                                                            // Aspose deletes by one-based position, so Delete(1)
                                                            // drops the part's first page. As in the TIF path, a
                                                            // one-page part then becomes empty.
                                                            separatedPdfDocument.Pages.Delete(1);
                                                        }
                                                        var newFile = new Medium(srcFile.FileName.Replace(Path.GetFileName(srcFile.FileName), Path.GetFileNameWithoutExtension(srcFile.FileName) + "_sep" + (++splitCount).ToString() + ".pdf"));
                                                        progress.Report(new ProgressMessage("Separating at page " + pageFrom + ": " + Path.GetFileName(newFile.FileName), processId, ProgressTypes.Log));
                                                        if (separatedPdfDocument.Pages.Count == 0)
                                                        {
                                                            switch (settings.EmptyMediaHandling)
                                                            {
                                                                case EmptyMediaHandling.RemoveDocument:
                                                                    progress.Report(new ProgressMessage("Document separated at page " + pageFrom + ": " + Path.GetFileName(newFile.FileName) + " contains no pages and will be ignored", processId, ProgressTypes.Warning));
                                                                    break;
                                                                case EmptyMediaHandling.ThrowError:
                                                                    throw new Exception("Document separated at page " + pageFrom + ": " + Path.GetFileName(newFile.FileName) + " contains no pages");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            separatedPdfDocument.Save(newFile.FileName);
                                                            // The end index is the next start minus 2, the
                                                            // zero-based index of page i. For example, a start
                                                            // at 4 closes the part with the page at index 2.
                                                            toReturn.Add(new SeparationData(pageFrom - 1, customSeparationPages[pix] - 2, newFile, settings.RemoveFirstPageSeparator));
                                                        }
                                                        separatedPdfDocument.Dispose();
                                                        separatedPdfDocument = new Document();
                                                        pageFrom = pageCount + 1;
                                                    }
                                                    pageCount++;
                                                    break;
                                                }
                                            case SeparationTypes.Locator:
                                            case SeparationTypes.Complex:
                                                {
                                                    // pageCount - 1 equals i - 1, the zero-based index
                                                    // of the current page.
                                                    var currentIsSep = separators.FirstOrDefault(p => p.PageIndex == pageCount-1);
                                                    if (currentIsSep != null)
                                                    {
                                                        // Same first-page rule as for TIF. Only After with
                                                        // index 1 flushes a part here, carrying this
                                                        // separator.
                                                        if (currentIsSep.PageIndex == 0 || (settings.SeparationPosition == SeparationPositions.After && currentIsSep.PageIndex == 1))
                                                        {
                                                            currentSep = currentIsSep;
                                                        }

                                                        if (separatedPdfDocument.Pages.Count > 0)
                                                        {
                                                            bool isNewPart = true;
                                                            if (settings.RemoveFirstPageSeparator)
                                                            {
                                                                if (currentSep != null || settings.SeparationType == SeparationTypes.Fixed)
                                                                {
                                                                    // Drops the part's first page when a separator
                                                                    // opened it. DocNoSeparator then becomes false.
                                                                    separatedPdfDocument.Pages.Delete(1);
                                                                    isNewPart = false;
                                                                }
                                                            }
                                                            if (currentSep == null)
                                                            {
                                                                currentSep = new Alternative();
                                                                isNewPart = true;
                                                            }
                                                            var newFile = new Medium(srcFile.FileName.Replace(Path.GetFileName(srcFile.FileName), Path.GetFileNameWithoutExtension(srcFile.FileName) + "_sep" + (++splitCount).ToString() + ".pdf"));
                                                            progress.Report(new ProgressMessage("Separating at page " + pageFrom + ": " + Path.GetFileName(newFile.FileName), processId, ProgressTypes.Log));
                                                            if (separatedPdfDocument.Pages.Count == 0)
                                                            {
                                                                switch (settings.EmptyMediaHandling)
                                                                {
                                                                    case EmptyMediaHandling.RemoveDocument:
                                                                        progress.Report(new ProgressMessage("Document separated at page " + pageFrom + ": " + Path.GetFileName(newFile.FileName) + " contains no pages and will be ignored", processId, ProgressTypes.Warning));
                                                                        break;
                                                                    case EmptyMediaHandling.ThrowError:
                                                                        throw new Exception("Document separated at page " + pageFrom + ": " + Path.GetFileName(newFile.FileName) + " contains no pages");
                                                                }
                                                            }
                                                            else
                                                            {
                                                                separatedPdfDocument.Save(newFile.FileName);
                                                                // The part ends at the page before the separator, in
                                                                // zero-based terms. Its value comes from the
                                                                // separator that opened it, or from the blank
                                                                // alternative for the leading part.
                                                                toReturn.Add(new SeparationData(pageFrom - 1, currentIsSep.PageIndex - 1, newFile, settings.RemoveFirstPageSeparator) { SeparationValue = currentSep.Value, DocNoSeparator = isNewPart });
                                                            }
                                                            separatedPdfDocument.Dispose();
                                                            separatedPdfDocument = new Document();
                                                            // The separator page begins the next part, and
                                                            // pageFrom holds its one-based number.
                                                            pageFrom = pageCount;
                                                        }
                                                        currentSep = currentIsSep;
                                                    }
                                                    separatedPdfDocument.Pages.Add(page);
                                                    pageCount++;
                                                    break;
                                                }
                                            default:
                                                throw new Exception("Unknown separation type: " + settings.SeparationType.ToString());
                                        }
                                    }
                                }
                                if (separatedPdfDocument.Pages.Count > 0)
                                {
                                    bool isNewPart = true;
                                    if (settings.RemoveFirstPageSeparator)
                                    {
                                        if (currentSep != null || settings.SeparationType == SeparationTypes.Fixed)
                                        {
                                            // The last part loses its first page when it was
                                            // opened by a separator, or always in Fixed mode.
                                            separatedPdfDocument.Pages.Delete(1);
                                            isNewPart = false;
                                        }
                                    }
                                    var newFile = new Medium(srcFile.FileName.Replace(Path.GetFileName(srcFile.FileName), Path.GetFileNameWithoutExtension(srcFile.FileName) + "_sep" + (++splitCount).ToString() + ".pdf"));
                                    progress.Report(new ProgressMessage("Separating at page " + pageFrom + ": " + Path.GetFileName(newFile.FileName), processId, ProgressTypes.Log));
                                    if (separatedPdfDocument.Pages.Count == 0)
                                    {
                                        switch (settings.EmptyMediaHandling)
                                        {
                                            case EmptyMediaHandling.RemoveDocument:
                                                progress.Report(new ProgressMessage("Document separated at page " + pageFrom + ": " + Path.GetFileName(newFile.FileName) + " contains no pages and will be ignored", processId, ProgressTypes.Warning));
                                                break;
                                            case EmptyMediaHandling.ThrowError:
                                                throw new Exception("Document separated at page " + pageFrom + ": " + Path.GetFileName(newFile.FileName) + " contains no pages");
                                        }
                                    }
                                    else
                                    {
                                        separatedPdfDocument.Save(newFile.FileName); 
                                        // Ends at the last zero-based page index. The value is
                                        // null when no separator was ever met.
                                        toReturn.Add(new SeparationData(pageFrom - 1, pdfDocument.Pages.Count - 1, newFile, settings.RemoveFirstPageSeparator) { SeparationValue = currentSep?.Value, DocNoSeparator = isNewPart });
                                    }
                                    separatedPdfDocument.Dispose();
                                }
                            }
                        }
                        // One entry per part written. Parts skipped as empty have no entry,
                        // although their suffix numbers were used.
                        return toReturn;
                    }
                default:
                    throw new Exception("Unhandled separation position: " + settings.SeparationPosition.ToString());
            }
        }
        /// <summary>
        /// Merges OCR results gathered during pattern matching into the source medium by ProfileId.
        /// For a profile the source already has, only pages with a new PageIndex are appended, so
        /// existing pages win over duplicates. A profile the source lacks is added as a whole
        /// result object.
        /// </summary>
        private static void UpdateOcrResults(Medium srcFile, WorkflowDocument mainDoc, List<OcrResult> ocrResults)
        {
            foreach (var res in ocrResults)
            {
                // ProfileId is compared with Equals, so the first source result with an equal id
                // receives the pages, and any later source results with the same id are not
                // touched.
                var r = srcFile.OcrResults.FirstOrDefault(p => p.ProfileId.Equals(res.ProfileId));
                if (r != null)
                {
                    foreach (var page in res.Pages)
                    {
                        // Pages are matched by index alone. The copies made during matching hold
                        // the same index as the source page, so they are not added twice.
                        if (!r.Pages.Any(p => p.PageIndex == page.PageIndex))
                        {
                            r.Pages.Add(page);
                        }
                    }
                }
                else
                {
                    // The collected result object itself is stored, so the source now holds the
                    // same instance and its pages.
                    srcFile.OcrResults.Add(res);
                }
            }
        }
        /// <summary>
        /// Only managed fields that the class does not own are held, so there is nothing to
        /// release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
