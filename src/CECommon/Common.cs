/*
 * Shared small types for progress reports, validation messages and paste modes, plus the abstract
 * locator base and a process-wide registry of locators keyed by Guid. Patterns and processing
 * types keep only a locator's Guid and resolve it through LocatorsCollection. Locators must
 * therefore be registered before any lookup, as CERunner does before loading settings.
 */
using CECommon.Interfaces;
using CECommon.Structures;

namespace CECommon
{
    public class ProgressMessage
    {
        public ProgressMessage(string message, int processId, ProgressTypes type)
        {
            Message = message;
            ProcessId = processId;
            Type = type;
        }

        public string Message { get; set; }
        public int ProcessId { get; set; }
        public ProgressTypes Type { get; set; }
    }

    public enum ProgressTypes
    {
        Log,
        Warning,
        Error
    }

    public class ValidateResult
    {
        public ValidateResult(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }

    /// <summary>
    /// Sets how a copied locator is merged into LocatorsCollection: ImportNew keeps an existing
    /// entry with the same Id, ImportAsNew re-keys the copy with a new Guid, and ImportOverwrite
    /// replaces the entry.
    /// </summary>
    public enum RulePasteLogic
    {
        ImportNew,
        ImportAsNew,
        ImportOverwrite
    }

    [Serializable]
    public abstract class BaseLocator : ILocator, IGuidIdentified, IItemsCopyPaste
    {
        /// <summary>
        /// The key used by LocatorsCollection; AddItemGlobal can reassign it.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        public abstract List<IAlternative> Execute(IFieldPopulator pop, List<WorkflowDocument> documents, int processId, IProgress<ProgressMessage> progress, CancellationToken ct, bool allPages, string valueFilter, IDocumentProcess docProcess, bool firstOnly);

        #region IItemsCopyPaste Members

        // a locator holds no nested items to copy
        public void StoreItems()
        {
        }

        public void UnStoreItems()
        {
        }

        public void UpdateFromStored(RulePasteLogic logic)
        {
        }

        #endregion
    }

    public static class LocatorsCollection
    {
        /// <summary>
        /// Static, so one list serves the whole process; lookups return the first entry with a
        /// given Id.
        /// </summary>
        private static List<BaseLocator> items = new List<BaseLocator>();

        public static BaseLocator GetItem(Guid id)
        {
            // Returns null when no locator has the id.
            return items.FirstOrDefault(p => p.Id.Equals(id));
        }

        public static void AddItemGlobal(BaseLocator item, bool asNew)
        {
            if (asNew)
            {
                // The passed object itself is re-keyed, so callers holding it see the new Id
                // afterwards.
                item.Id = Guid.NewGuid();
            }
            // A duplicate Id is dropped without notice, and the entry already registered stays.
            if (GetItem(item.Id) == null)
            {
                items.Add(item);
            }
        }

        public static void ReplaceItemGlobal(BaseLocator item)
        {
            int index = items.FindIndex(p => p.Id.Equals(item.Id));
            if (index >= 0)
            {
                // Replacing at the same index keeps the list order.
                items[index] = item;
            }
            else
            {
                items.Add(item);
            }
        }
    }
}
