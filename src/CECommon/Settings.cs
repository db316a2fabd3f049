/*
 * Base types for activity settings, and the helpers that read them from XML. SettingsLoader reads
 * named child elements. When loading is optional, a missing element maps to null, 0, false or
 * Guid.Empty; otherwise it throws. ActivityProcessType and its two subclasses save and load a
 * processing type, either as a locator reference by Guid or as an embedded pattern, each calling
 * the base method first and adding its own children. For copy-paste, the locator subclass captures
 * its locator while the pattern subclass forwards each step to its pattern.
 */
using CECommon.Interfaces;
using CECommon.Matchers;
using System.Xml;

namespace CECommon.Settings
{
    [Serializable]
    public abstract class SettingsProfile : ISettingsObject
    {
        public Guid ProjectId { get; set; }

        /// <summary>
        /// Callers pass in their own element so ProjectId ends up beside their settings; the same
        /// element is returned.
        /// </summary>
        public XmlElement SaveBaseToXml(XmlDocument xml, XmlElement xn)
        {
            XmlElement xnChild = xml.CreateElement("ProjectId");
            xnChild.InnerText = ProjectId.ToString();
            xn.AppendChild(xnChild);
            return xn;
        }

        public void LoadBaseToXml(XmlNode xn)
        {
            // Always optional, so a profile without ProjectId loads Guid.Empty.
            ProjectId = SettingsLoader.LoadGuid(xn, "ProjectId", true);
        }

        public abstract XmlElement SaveToXml(XmlDocument xml);
        public abstract ISettingsObject LoadFromXml(XmlNode xn, bool optional);
        public abstract List<ValidateResult> Validate();
        public abstract void StoreItems();
        public abstract void UnStoreItems();
        public abstract void UpdateFromStored(RulePasteLogic logic);

        public virtual bool HasLocatorId(Guid id)
        {
            // the base profile holds no locator
            return false;
        }

        public virtual void ReplaceLocatorId(Guid oldId, Guid newId)
        {
        }
    }

    public static class SettingsLoader
    {
        public static int LoadInteger(XmlNode xn, string name, bool optional)
        {
            string value = LoadString(xn, name, optional);
            // A missing value gives 0, and a present non-numeric value makes int.Parse throw.
            return value == null ? 0 : int.Parse(value);
        }

        public static bool LoadBoolean(XmlNode xn, string name, bool optional)
        {
            string value = LoadString(xn, name, optional);
            // A missing value gives false, and bool.Parse accepts True or False in any letter case
            // and throws on anything else.
            return value != null && bool.Parse(value);
        }

        public static Guid LoadGuid(XmlNode xn, string name, bool optional)
        {
            string value = LoadString(xn, name, optional);
            return value == null ? Guid.Empty : Guid.Parse(value);
        }

        public static string LoadString(XmlNode xn, string name, bool optional)
        {
            // The name is a relative XPath, so only a direct child element with that name is
            // found.
            XmlNode xnChild = xn.SelectSingleNode(name);
            if (xnChild == null && !optional)
            {
                throw new Exception("Setting " + name + " is missing");
            }
            // Returns the element's InnerText, or null when the element is missing and loading is
            // optional.
            return xnChild?.InnerText;
        }
    }

    [Serializable]
    public class ActivityProcessType
    {
        public virtual XmlElement SaveToXml(XmlDocument xml)
        {
            // Every subclass writes into an element with this fixed name, not its type name, so
            // the concrete type is not recorded in it.
            return xml.CreateElement("ActivityProcessType");
        }

        public virtual ActivityProcessType LoadFromXml(XmlNode xnMain, bool optional)
        {
            return this;
        }

        public virtual List<ValidateResult> Validate()
        {
            return new List<ValidateResult>();
        }

        public virtual void StoreItems()
        {
        }

        public virtual void UnStoreItems()
        {
        }

        public virtual void UpdateFromStored(RulePasteLogic logic)
        {
        }
    }

    [Serializable]
    public abstract class ActivityProcessTypeLocator : ActivityProcessType
    {
        protected Guid locatorId;

        public Guid LocatorId
        {
            get { return locatorId; }
            set { locatorId = value; }
        }
        /// <summary>
        /// Abstract, so each subclass decides how LocatorId becomes a locator; StoreItems reads it.
        /// </summary>
        public abstract ILocator Locator { get; set; }
        public ILocator StoredLocator { get; set; }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xn = base.SaveToXml(xml);
            XmlElement xnChild = xml.CreateElement("LocatorId");
            xnChild.InnerText = LocatorId.ToString();
            xn.AppendChild(xnChild);
            return xn;
        }

        public override ActivityProcessType LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
            LocatorId = SettingsLoader.LoadGuid(xnMain, "LocatorId", optional);
            return this;
        }

        public override void StoreItems()
        {
            // Captures whatever Locator returns at this moment. UpdateFromStored is not
            // overridden, so the base no-op runs for this type.
            StoredLocator = Locator;
        }

        public override void UnStoreItems()
        {
            StoredLocator = null;
        }
    }

    [Serializable]
    public class ActivityProcessTypePattern : ActivityProcessType
    {
        public IPattern Pattern { get; set; }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xn = base.SaveToXml(xml);
            xn.AppendChild(Pattern.SaveToXml(xml));
            return xn;
        }

        public override ActivityProcessType LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
            // Pattern must already be set, because its runtime type names the element to read,
            // matching the element name BasePattern.SaveToXml writes.
            XmlNode xn = xnMain.SelectSingleNode(Pattern.GetType().FullName);
            if (xn == null && !optional)
            {
                throw new Exception("Setting " + Pattern.GetType().FullName + " is missing");
            }
            if (xn != null)
            {
                // Loads into the existing Pattern instance rather than creating a new one.
                Pattern.LoadFromXml(xn, optional);
            }
            return this;
        }

        /// <summary>
        /// The cast relies on the pattern also implementing IItemsCopyPaste, as BasePattern does;
        /// IPattern does not declare these methods.
        /// </summary>
        public override void StoreItems()
        {
            ((IItemsCopyPaste)Pattern).StoreItems();
        }

        public override void UnStoreItems()
        {
            ((IItemsCopyPaste)Pattern).UnStoreItems();
        }

        public override void UpdateFromStored(RulePasteLogic logic)
        {
            ((IItemsCopyPaste)Pattern).UpdateFromStored(logic);
        }
    }
}
