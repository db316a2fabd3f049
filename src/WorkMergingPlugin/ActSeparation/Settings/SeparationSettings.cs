/*
 * Holds the settings for splitting a document, built around one swappable mode object. Assigning
 * SeparationType replaces SeparationTypeObject with a new instance of the matching class.
 * Validation, locator-id lookup and replacement, and the store/unstore/paste calls are all
 * forwarded to that object. SaveToXml writes the scalar options and then nests the mode object's
 * element. LoadFromXml must assign SeparationType before reading that nested node, so the data
 * lands in the freshly created object rather than in one that is thrown away.
 */
using CEActExtraction.Settings;
using CEActExtraction.Settings.ExtractionTypes;
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;

namespace CEActSeparation.Settings
{
    #region Separate Doc
    /// <summary>
    /// Profile whose behaviour depends mostly on SeparationTypeObject; the other properties are
    /// options shared by every mode.
    /// </summary>
    [Serializable]
    public class SeparationSettings : SettingsProfile
    {
        public SeparationSettings()
            : base()
        {
            // Going through the property setter here means SeparationTypeObject is never null
            // after construction, which Validate, SaveToXml and the store methods rely on because
            // they dereference it without a check.
            SeparationType = SeparationTypes.Fixed;
        }

        private SeparationTypes separationType;

        public bool RemoveFirstPageSeparator { get; set; }
        /// <summary>
        /// Every assignment builds a new mode object, even when the value is unchanged, so any
        /// settings held by the previous object are lost.
        /// </summary>
        public SeparationTypes SeparationType
        {
            get { return separationType; }
            set
            {
                separationType = value;
                switch (separationType)
                {
                    case SeparationTypes.Locator:
                        SeparationTypeObject = new SeparationTypeLocator();
                        break;
                    case SeparationTypes.Fixed:
                        SeparationTypeObject = new SeparationTypeFixed();
                        break;
                    case SeparationTypes.Complex:
                        SeparationTypeObject = new SeparationTypePattern();
                        break;
                    case SeparationTypes.Media:
                        SeparationTypeObject = new SeparationTypeMedia();
                        break;
                    default:
                        // Reached when an int outside the four members is cast to SeparationTypes,
                        // for example a bad value read by LoadFromXml.
                        throw new Exception("Unknown separation type: " + separationType.ToString());
                }
            }
        }

        /// <summary>
        /// The public setter can replace this object without changing SeparationType, so the two
        /// can disagree if callers assign it directly.
        /// </summary>
        public ActivityProcessType SeparationTypeObject { get; set; }
        public EmptyMediaHandling EmptyMediaHandling { get; set; }
        public bool IsSplitMediaOnly { get; set; }

        /// <summary>
        /// The root element is named after the runtime type's full name. Enums are written as their
        /// int values and bools as True/False text.
        /// </summary>
        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xn = xml.CreateElement(this.GetType().FullName);
            xn = base.SaveBaseToXml(xml, xn);

            XmlElement xnChild = xml.CreateElement("SeparationType");
            // Because the enum is stored as an int, reordering SeparationTypes members would
            // change the meaning of saved files: Fixed is 0, Locator 1, Complex 2, Media 3.
            xnChild.InnerText = ((int)SeparationType).ToString();
            xn.AppendChild(xnChild);

            xnChild = xml.CreateElement("RemoveFirstPageSeparator");
            xnChild.InnerText = RemoveFirstPageSeparator.ToString();
            xn.AppendChild(xnChild);

            xnChild = xml.CreateElement("IsSplitMediaOnly");
            xnChild.InnerText = IsSplitMediaOnly.ToString();
            xn.AppendChild(xnChild);

            xnChild = xml.CreateElement("EmptyMediaHandling");
            xnChild.InnerText = ((int)EmptyMediaHandling).ToString();
            xn.AppendChild(xnChild);

            xnChild = xml.CreateElement("SeparationPosition");
            xnChild.InnerText = ((int)SeparationPosition).ToString();
            xn.AppendChild(xnChild);

            // Appended last, after the scalar options, as a child element produced by the mode
            // object itself.
            xn.AppendChild(SeparationTypeObject.SaveToXml(xml));

            return xn;
        }

        public override ISettingsObject LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadBaseToXml(xnMain);

            // Must come first: this assignment creates the mode object that the nested node is
            // loaded into further down.
            SeparationType = (SeparationTypes)SettingsLoader.LoadInteger(xnMain, "SeparationType", optional);
            RemoveFirstPageSeparator = SettingsLoader.LoadBoolean(xnMain, "RemoveFirstPageSeparator", optional);
            IsSplitMediaOnly = SettingsLoader.LoadBoolean(xnMain, "IsSplitMediaOnly", optional);
            EmptyMediaHandling = (EmptyMediaHandling)SettingsLoader.LoadInteger(xnMain, "EmptyMediaHandling", optional);
            // Loaded after RemoveFirstPageSeparator on purpose, since this setter can clear it.
            // For example, saved values True and 1 (After) load as RemoveFirstPageSeparator false.
            SeparationPosition = (SeparationPositions)SettingsLoader.LoadInteger(xnMain, "SeparationPosition", optional);

            // If no such child exists, the new mode object keeps its constructor defaults.
            XmlNode xn = xnMain.SelectSingleNode("ActivityProcessType");
            if (xn != null)
            {
                SeparationTypeObject.LoadFromXml(xn, optional);
            }

            return this;
        }

        /// <summary>
        /// Only the mode object's checks are collected here; the scalar options are not validated.
        /// </summary>
        public override List<ValidateResult> Validate()
        {
            List<ValidateResult> res = new List<ValidateResult>();

            res.AddRange(SeparationTypeObject.Validate());

            return res;
        }

        /// <summary>
        /// Checks the base profile first, then the locator id in Locator mode or the pattern's
        /// locators in Complex mode. Fixed and Media modes add nothing beyond the base check.
        /// </summary>
        public override bool HasLocatorId(Guid id)
        {
            if (base.HasLocatorId(id)) return true;

            SeparationTypeLocator locSetting = SeparationTypeObject as SeparationTypeLocator;
            if (locSetting != null)
            {
                if (locSetting.LocatorId.Equals(id))
                    return true;
            }
            SeparationTypePattern patSetting = SeparationTypeObject as SeparationTypePattern;
            if (patSetting != null)
            {
                if (((IItemsFindReplace)patSetting.Pattern).HasLocatorId(id))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// In Locator mode the id is changed only when it equals oldId. In Complex mode the pattern
        /// handles the replacement itself.
        /// </summary>
        public override void ReplaceLocatorId(Guid oldId, Guid newId)
        {
            base.ReplaceLocatorId(oldId, newId);

            SeparationTypeLocator locSetting = SeparationTypeObject as SeparationTypeLocator;
            if (locSetting != null)
            {
                if (locSetting.LocatorId.Equals(oldId))
                {
                    locSetting.LocatorId = newId;
                }
            }
            SeparationTypePattern patSetting = SeparationTypeObject as SeparationTypePattern;
            if (patSetting != null)
            {
                ((IItemsFindReplace)patSetting.Pattern).ReplaceLocatorId(oldId, newId);
            }
        }

        /// <summary>
        /// These three copy/paste hooks simply forward to the current mode object, so they act on
        /// whichever mode is set at the time of the call.
        /// </summary>
        public override void StoreItems()
        {
            SeparationTypeObject.StoreItems();
        }

        public override void UnStoreItems()
        {
            SeparationTypeObject.UnStoreItems();
        }

        public override void UpdateFromStored(RulePasteLogic logic)
        {
            SeparationTypeObject.UpdateFromStored(logic);
        }

        private SeparationPositions separationPosition;
        /// <summary>
        /// Removing the first page separator only applies when separating before the separator.
        /// Choosing After or Both forces it to false, but setting RemoveFirstPageSeparator
        /// afterwards is not checked again.
        /// </summary>
        public SeparationPositions SeparationPosition
        {
            get { return separationPosition; }
            set
            {
                separationPosition = value;
                if (value != SeparationPositions.Before)
                    RemoveFirstPageSeparator = false;
            }
        }
    }

    /// <summary>
    /// Complex corresponds to SeparationTypePattern in the SeparationType setter.
    /// </summary>
    public enum SeparationTypes
    {
        Fixed,
        Locator,
        Complex,
        Media
    }
    public enum EmptyMediaHandling
    {
        [Description("Remove document")]
        RemoveDocument,
        [Description("Generate error")]
        ThrowError
    }
    public enum SeparationPositions
    {
        [Description("Separate before separator")]
        Before,
        [Description("Separate after separator")]
        After,
        [Description("Separate before and after separator")]
        Both
    }


    /// <summary>
    /// Mode that separates by a page specification string and a step; it has no locator, so it adds
    /// nothing to the locator-id checks.
    /// </summary>
    [Serializable]
    public class SeparationTypeFixed : ActivityProcessType
    {
        public SeparationTypeFixed()
            : base()
        {
            // Defaults that are used when a new instance is created, including when LoadFromXml
            // finds no nested node.
            SeparationPages = "1-N";
            Step = 1;
        }

        public string SeparationPages { get; set; }
        public int Step { get; set; }

        public override  XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xn = base.SaveToXml( xml);
            XmlElement xnChild = xml.CreateElement("SeparationPages");
            xnChild.InnerText = SeparationPages;
            xn.AppendChild(xnChild);

            xnChild = xml.CreateElement("Step");
            xnChild.InnerText = Step.ToString();
            xn.AppendChild(xnChild);

            return xn;
        }

        public override ActivityProcessType LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
            SeparationPages = SettingsLoader.LoadString(xnMain, "SeparationPages", optional);
            Step = SettingsLoader.LoadInteger(xnMain, "Step", optional);
            return this;
        }
    }

    [Serializable]
    public class SeparationTypeLocator : ActivityProcessTypeLocator
    {
        /// <summary>
        /// Only the Guid is kept. Reading resolves it through LocatorsCollection each time, and
        /// Guid.Empty means no locator.
        /// </summary>
        public override ILocator Locator
        {
            get
            {
                if (locatorId.Equals(Guid.Empty)) return null;
                return LocatorsCollection.GetItem(locatorId);
            }
            set
            {
                // A non-null value must implement IGuidIdentified, or the cast throws
                // InvalidCastException.
                if (value == null) locatorId = Guid.Empty;
                else locatorId = ((IGuidIdentified)value).Id;
            }
        }
        public bool SeparateOnValueChange { get; set; }

        #region IItemsCopyPaste Members

        /// <summary>
        /// Does nothing if nothing was stored. ImportNew and ImportAsNew add the stored locator
        /// globally, passing false or true respectively, and then take its Id after the add.
        /// ImportOverwrite replaces the global item and leaves LocatorId unchanged. For any logic
        /// value, the stored locator then gets its own UpdateFromStored call.
        /// </summary>
        public override void UpdateFromStored(RulePasteLogic logic)
        {
            if (this.StoredLocator != null)
            {
                switch (logic)
                {
                    case RulePasteLogic.ImportNew:
                            LocatorsCollection.AddItemGlobal(this.StoredLocator as BaseLocator, false);
                            this.LocatorId = ((IGuidIdentified)this.StoredLocator).Id;
                            break;
                    case RulePasteLogic.ImportAsNew:
                        LocatorsCollection.AddItemGlobal(this.StoredLocator as BaseLocator, true);
                        this.LocatorId = ((IGuidIdentified)this.StoredLocator).Id;
                        break;
                    case RulePasteLogic.ImportOverwrite:
                        LocatorsCollection.ReplaceItemGlobal(this.StoredLocator as BaseLocator);
                        break;
                }
                ((IItemsCopyPaste)this.StoredLocator).UpdateFromStored(logic);
            }
        }

        #endregion

        /// <summary>
        /// Locator is null when no id is set or when the collection lookup returns null for the id,
        /// and both cases produce the same message.
        /// </summary>
        public override List<ValidateResult> Validate()
        {
            List<ValidateResult> res = new List<ValidateResult>();

            if (Locator == null)
                res.Add(new ValidateResult("Separation locator type has no valid locator set"));
            
            return res;
        }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xn = base.SaveToXml(xml);

            XmlElement xnChild = xml.CreateElement("SeparateOnValueChange");
            xnChild.InnerText = this.SeparateOnValueChange.ToString();
            xn.AppendChild(xnChild);

            return xn;
        }

        public override ActivityProcessType LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
            SeparateOnValueChange = SettingsLoader.LoadBoolean(xnMain, "SeparateOnValueChange", optional);
            return this;
        }
    }

    /// <summary>
    /// Mode with no settings of its own; saving and loading only cover what the base class handles.
    /// </summary>
    [Serializable]
    public class SeparationTypeMedia : ActivityProcessType
    {
        public override XmlElement SaveToXml(XmlDocument xml)
        {
            return base.SaveToXml(xml);
        }

        public override ActivityProcessType LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadFromXml(xnMain, optional);
            return this;
        }
    }

    [Serializable]
    public class SeparationTypePattern : ActivityProcessTypePattern
    {
        /// <summary>
        /// Starts with a root ExtractionPattern that holds one AND group with a fresh Guid, so the
        /// pattern tree has a group to add conditions to from the start.
        /// </summary>
        public SeparationTypePattern()
            : base()
        {
            base.Pattern = new ExtractionPattern();
            List<BasePattern> patterns = ((ExtractionPattern)base.Pattern).Patterns;
            ExtractionPattern andPattern = new ExtractionPattern();
            andPattern.Id = Guid.NewGuid();
            andPattern.MatchLogic = MatchLogic.AND;
            patterns.Add(andPattern);
        }
    }
    #endregion Separate Doc
}
