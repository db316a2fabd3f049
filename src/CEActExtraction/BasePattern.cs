/*
 * Builds a tree of document-matching patterns. ExtractionPattern holds child BasePattern items and
 * combines their IsMatch results by AND or OR, while leaf patterns decide a match themselves.
 * Locator-id lookups, replacement and the copy-paste steps (StoreItems, UpdateFromStored,
 * UnStoreItems) are passed down to each child, so one call on the root reaches every leaf. Saving
 * writes each pattern as an element named by its runtime type's full name, with an Id child.
 * Loading rebuilds the children from those names by reflection, so each saved name must be
 * resolvable by Type.GetType from the full name alone.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Matchers;
using CECommon.Settings;
using CECommon.Structures;
using System.Xml;

namespace CEActExtraction.Settings
{
    /// <summary>
    /// Saved in XML as its integer value, with AND as 0 and OR as 1, so reordering the members
    /// changes the meaning of saved settings.
    /// </summary>
    public enum MatchLogic
    {
        AND,
        OR
    }

    [Serializable]
    public abstract class BasePattern : IPattern, IItemsFindReplace, IItemsCopyPaste
    {
        /// <summary>
        /// Each instance starts with a fresh Guid, and LoadFromXml overwrites it only when the XML
        /// holds an Id element.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        public abstract bool IsMatch(WorkflowDocument doc, bool includeChildren, IProgress<ProgressMessage> progress, CancellationToken ct, Guid projectId, IDocumentProcess docProcess, bool allPages);
        public abstract bool HasLocatorId(Guid id);
        public abstract void ReplaceLocatorId(Guid oldId, Guid newId);
        public abstract void StoreItems();
        public abstract void UnStoreItems();
        public abstract void UpdateFromStored(RulePasteLogic logic);

        /// <summary>
        /// Both subclasses call this first and append their own children to the returned element,
        /// so Id comes before their settings.
        /// </summary>
        public virtual XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xn = xml.CreateElement(this.GetType().FullName);
            XmlElement xnChild = xml.CreateElement("Id");
            xnChild.InnerText = Id.ToString();
            xn.AppendChild(xnChild);
            return xn;
        }

        public virtual ISettingsObject LoadFromXml(XmlNode xnMain, bool optional)
        {
            // With optional true, a missing Id keeps the generated Guid; with optional false,
            // LoadString throws. A present but malformed value makes Guid.Parse throw.
            string value = SettingsLoader.LoadString(xnMain, "Id", optional);
            if (value != null)
            {
                Id = Guid.Parse(value);
            }
            return this;
        }
    }

    [Serializable]
    public class ExtractionPattern : BasePattern
    {
        public List<BasePattern> Patterns { get; } = new List<BasePattern>();
        public MatchLogic MatchLogic { get; set; }

        public override bool IsMatch(WorkflowDocument doc, bool includeChildren, IProgress<ProgressMessage> progress, CancellationToken ct, Guid projectId, IDocumentProcess docProcess, bool allPages)
        {
            // AND needs a non-empty list, because All returns true for no patterns. Both branches
            // stop at the first child that decides the result, so later children may not run at
            // all.
            if (MatchLogic == MatchLogic.AND)
            {
                return Patterns.Count > 0 && Patterns.All(p => p.IsMatch(doc, includeChildren, progress, ct, projectId, docProcess, allPages));
            }
            // OR over an empty list gives false.
            return Patterns.Any(p => p.IsMatch(doc, includeChildren, progress, ct, projectId, docProcess, allPages));
        }

        public override bool HasLocatorId(Guid id)
        {
            return Patterns.Any(p => p.HasLocatorId(id));
        }

        public override void ReplaceLocatorId(Guid oldId, Guid newId)
        {
            // Every child gets the replacement, so a locator id shared by several leaves is
            // changed in all of them.
            Patterns.ForEach(p => p.ReplaceLocatorId(oldId, newId));
        }

        public override void StoreItems()
        {
            Patterns.ForEach(p => p.StoreItems());
        }

        public override void UnStoreItems()
        {
            Patterns.ForEach(p => p.UnStoreItems());
        }

        public override void UpdateFromStored(RulePasteLogic logic)
        {
            Patterns.ForEach(p => p.UpdateFromStored(logic));
        }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xn = base.SaveToXml(xml);

            XmlElement xnChild = xml.CreateElement("MatchLogic");
            xnChild.InnerText = ((int)MatchLogic).ToString();
            xn.AppendChild(xnChild);

            xnChild = xml.CreateElement("Patterns");
            foreach (BasePattern pattern in Patterns)
            {
                xnChild.AppendChild(pattern.SaveToXml(xml));
            }
            xn.AppendChild(xnChild);

            return xn;
        }

        public override ISettingsObject LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
            // Under optional loading, a missing MatchLogic reads as 0, which is AND.
            MatchLogic = (MatchLogic)SettingsLoader.LoadInteger(xnMain, "MatchLogic", optional);

            // Clearing first makes a load replace the children instead of adding to ones already
            // present.
            Patterns.Clear();
            XmlNode xn = xnMain.SelectSingleNode("Patterns");
            if (xn != null)
            {
                foreach (XmlNode xnPattern in xn.ChildNodes)
                {
                    // each pattern is saved under its type's full name
                    BasePattern pattern = (BasePattern)Activator.CreateInstance(Type.GetType(xnPattern.Name));
                    // Loading recurses, so a nested ExtractionPattern element rebuilds its whole
                    // subtree.
                    pattern.LoadFromXml(xnPattern, optional);
                    Patterns.Add(pattern);
                }
            }
            return this;
        }
    }
}
