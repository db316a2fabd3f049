/*
 * A leaf pattern that refers to a locator by Guid in the global LocatorsCollection, rather than
 * holding it. It matches a document when that locator returns at least one value. For copy-paste,
 * StoreItems captures the locator object so it can travel with the pattern, UpdateFromStored
 * registers it in the collection according to the paste logic, and UnStoreItems drops the
 * reference. Only LocatorId is written to this pattern's XML element.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using System.Xml;

namespace CEActExtraction.Settings.ExtractionTypes
{
    [Serializable]
    public class LocatorPattern : BasePattern
    {
        /// <summary>
        /// The locator is looked up on every IsMatch call, so a locator replaced in the collection
        /// takes effect without touching the pattern.
        /// </summary>
        public Guid LocatorId { get; set; }
        /// <summary>
        /// Holds a value only between StoreItems and UnStoreItems; when null, UpdateFromStored does
        /// nothing.
        /// </summary>
        public ILocator StoredLocator { get; set; }

        // matches when the locator finds a value in the document, or in its children
        public override bool IsMatch(WorkflowDocument doc, bool includeChildren, IProgress<ProgressMessage> progress, CancellationToken ct, Guid projectId, IDocumentProcess docProcess, bool allPages)
        {
            // A locator missing from the collection makes the pattern not match instead of
            // throwing, because the && below skips Execute.
            ILocator locator = LocatorsCollection.GetItem(LocatorId);
            List<WorkflowDocument> documents = new List<WorkflowDocument>() { doc };
            if (includeChildren)
            {
                documents.AddRange(doc.Children);
            }
            // The filter ".*" accepts any found value and firstOnly stops at the first one, since
            // one hit is enough for a match. No field populator is passed.
            return locator != null && locator.Execute(null, documents, docProcess.ProcessId, progress, ct, allPages, ".*", docProcess, true).Count > 0;
        }

        public override bool HasLocatorId(Guid id)
        {
            return LocatorId.Equals(id);
        }

        public override void ReplaceLocatorId(Guid oldId, Guid newId)
        {
            if (LocatorId.Equals(oldId))
            {
                LocatorId = newId;
            }
        }

        public override void StoreItems()
        {
            StoredLocator = LocatorsCollection.GetItem(LocatorId);
        }

        public override void UnStoreItems()
        {
            StoredLocator = null;
        }

        public override void UpdateFromStored(RulePasteLogic logic)
        {
            if (StoredLocator != null)
            {
                switch (logic)
                {
                    case RulePasteLogic.ImportNew:
                    case RulePasteLogic.ImportAsNew:
                        // ImportNew passes asNew false, so the locator is added only when no entry
                        // with its Id exists and an existing entry is kept. ImportAsNew gives the
                        // stored locator a new Guid and then adds it, and the next line points the
                        // pattern at that new Id.
                        LocatorsCollection.AddItemGlobal(StoredLocator as BaseLocator, logic == RulePasteLogic.ImportAsNew);
                        LocatorId = ((IGuidIdentified)StoredLocator).Id;
                        break;
                    case RulePasteLogic.ImportOverwrite:
                        // Overwrite leaves LocatorId as it is and swaps the collection entry with
                        // that Id, or appends the locator when there is none.
                        LocatorsCollection.ReplaceItemGlobal(StoredLocator as BaseLocator);
                        break;
                }
                ((IItemsCopyPaste)StoredLocator).UpdateFromStored(logic);
            }
        }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xn = base.SaveToXml(xml);
            XmlElement xnChild = xml.CreateElement("LocatorId");
            xnChild.InnerText = LocatorId.ToString();
            xn.AppendChild(xnChild);
            return xn;
        }

        public override ISettingsObject LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
            LocatorId = SettingsLoader.LoadGuid(xnMain, "LocatorId", optional);
            return this;
        }
    }
}
