/*
 * Contracts that connect activities, the document process they run on, locators and their results,
 * and settings objects that save and load themselves as XML. Copy-paste runs StoreItems, then
 * UpdateFromStored with a RulePasteLogic, then UnStoreItems, as the pattern implementations use
 * it. Find-replace lets callers test for and rename a locator Guid inside nested settings.
 */
using CECommon.Settings;
using CECommon.Structures;
using System.Xml;

namespace CECommon.Interfaces
{
    public interface IActivity
    {
        bool Execute(IDocumentProcess docProcess, SettingsProfile settings, IFieldPopulator pop);
    }

    public interface IDocumentProcess
    {
        int ProcessId { get; }
        IEnumerable<WorkflowDocument> CurrentExportDocuments { get; }
        IEnumerable<WorkflowDocument> AllExportDocuments { get; }
        Workflow ISelectedWorkflow { get; }
    }

    public interface IFieldPopulator
    {
    }

    public interface ILocator
    {
        /// <summary>
        /// In RegexLocator, allPages false limits reading to page index 0, valueFilter is a regular
        /// expression that each found value must match, and firstOnly stops after the first
        /// accepted value.
        /// </summary>
        List<IAlternative> Execute(IFieldPopulator pop, List<WorkflowDocument> documents, int processId, IProgress<ProgressMessage> progress, CancellationToken ct, bool allPages, string valueFilter, IDocumentProcess docProcess, bool firstOnly);
    }

    public interface IAlternative
    {
        int PageIndex { get; set; }
        string Value { get; set; }
    }

    public interface IGuidIdentified
    {
        Guid Id { get; }
    }

    public interface IItemsCopyPaste
    {
        void StoreItems();
        void UnStoreItems();
        void UpdateFromStored(RulePasteLogic logic);
    }

    public interface IItemsFindReplace
    {
        bool HasLocatorId(Guid id);
        void ReplaceLocatorId(Guid oldId, Guid newId);
    }

    public interface ISettingsObject
    {
        XmlElement SaveToXml(XmlDocument xml);
        /// <summary>
        /// The shown implementations return the object itself.
        /// </summary>
        ISettingsObject LoadFromXml(XmlNode xn, bool optional);
    }
}
