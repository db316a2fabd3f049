/*
 * Checks SeparationSettings' XML round trip, validation, locator-id search and replace, and the
 * copy-paste storing and importing of locators for the Locator and Complex types. UseLocator
 * attaches a locator id to either type and returns whichever object holds it. The tests then reach
 * that object through dynamic, since both kinds expose LocatorId and StoredLocator by name.
 */
using CEActExtraction.Settings;
using CEActExtraction.Settings.ExtractionTypes;
using CEActSeparation.Locators;
using CEActSeparation.Settings;
using CECommon;
using System.Xml;
using Xunit;

namespace CEActSeparation.Tests
{
    public class SettingsTests
    {
        private static string Save(SeparationSettings settings)
        {
            // Two settings count as equal when their fresh saves give the same OuterXml.
            return settings.SaveToXml(new XmlDocument()).OuterXml;
        }

        // the Locator type itself, or the condition that the Complex type's pattern gets
        public static dynamic UseLocator(SeparationSettings settings, Guid locatorId)
        {
            // Locator settings take the id directly; any other type goes on to the Complex path
            // below.
            if (settings.SeparationTypeObject is SeparationTypeLocator locatorType)
            {
                locatorType.LocatorId = locatorId;
                return locatorType;
            }
            LocatorPattern condition = new LocatorPattern() { LocatorId = locatorId };
            ((ExtractionPattern)((ExtractionPattern)((SeparationTypePattern)settings.SeparationTypeObject).Pattern).Patterns[0]).Patterns.Add(condition);
            return condition;
        }

        [Fact]
        public void XmlGivesBackTheSameSettings()
        {
            foreach (SeparationTypes type in Enum.GetValues<SeparationTypes>())
            {
                // Every general option is set, and the position cycles with the enum value modulo
                // 3 so different types save different positions.
                SeparationSettings settings = new SeparationSettings() { SeparationType = type, ProjectId = Guid.NewGuid(), IsSplitMediaOnly = true, EmptyMediaHandling = EmptyMediaHandling.ThrowError, RemoveFirstPageSeparator = true, SeparationPosition = (SeparationPositions)((int)type % 3) };
                switch (settings.SeparationTypeObject)
                {
                    case SeparationTypeFixed fixedType:
                        fixedType.SeparationPages = "2,5-N";
                        fixedType.Step = 3;
                        break;
                    case SeparationTypeLocator locatorType:
                        locatorType.LocatorId = Guid.NewGuid();
                        locatorType.SeparateOnValueChange = true;
                        break;
                    case SeparationTypePattern patternType:
                        UseLocator(settings, Guid.NewGuid());
                        ((ExtractionPattern)patternType.Pattern).MatchLogic = MatchLogic.OR;
                        break;
                }
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(Save(settings));

                // LoadFromXml's second argument decides whether a missing element is tolerated:
                // below, true leaves Step at 0 and false throws naming Step.
                SeparationSettings loaded = (SeparationSettings)new SeparationSettings().LoadFromXml(xml.DocumentElement, false);

                Assert.Equal(Save(settings), Save(loaded));
                // ProjectId is also compared directly, besides the saved XML.
                Assert.Equal(settings.ProjectId, loaded.ProjectId);
            }

            XmlDocument fixedXml = new XmlDocument();
            fixedXml.LoadXml(Save(new SeparationSettings()));
            // Removing Step from saved default (fixed) settings gives an incomplete profile to
            // load.
            XmlNode step = fixedXml.SelectSingleNode("//Step");
            step.ParentNode.RemoveChild(step);
            Assert.Equal(0, ((SeparationTypeFixed)((SeparationSettings)new SeparationSettings().LoadFromXml(fixedXml.DocumentElement, true)).SeparationTypeObject).Step);
            Exception ex = Assert.Throws<Exception>(() => new SeparationSettings().LoadFromXml(fixedXml.DocumentElement, false));
            Assert.Contains("Step", ex.Message);
        }

        [Fact]
        public void ValidateNeedsTheLocatorInTheCollection()
        {
            SeparationSettings settings = new SeparationSettings() { SeparationType = SeparationTypes.Locator };
            UseLocator(settings, Guid.NewGuid());
            // An id never added to LocatorsCollection gives exactly one validation message.
            Assert.Equal("Separation locator type has no valid locator set", settings.Validate().Single().Message);

            // A locator that is in the collection gives no messages.
            Assert.Empty(LocatorTests.LocatorSettings("X").Validate());
        }

        [Theory]
        [InlineData(SeparationTypes.Locator)]
        [InlineData(SeparationTypes.Complex)]
        public void FindAndReplaceTheLocatorId(SeparationTypes type)
        {
            Guid oldId = Guid.NewGuid();
            Guid newId = Guid.NewGuid();
            SeparationSettings settings = new SeparationSettings() { SeparationType = type };
            UseLocator(settings, oldId);
            Assert.True(settings.HasLocatorId(oldId));
            Assert.False(settings.HasLocatorId(newId));

            // After the replacement the old id is found nowhere in the settings and the new one
            // is.
            settings.ReplaceLocatorId(oldId, newId);

            Assert.False(settings.HasLocatorId(oldId));
            Assert.True(settings.HasLocatorId(newId));
        }

        [Theory]
        [InlineData(SeparationTypes.Locator)]
        [InlineData(SeparationTypes.Complex)]
        public void CopyPasteStoresAndImportsTheLocators(SeparationTypes type)
        {
            Guid id = LocatorTests.AddLocator("X");
            SeparationSettings settings = new SeparationSettings() { SeparationType = type };
            dynamic item = UseLocator(settings, id);
            // StoreItems puts the collection's own locator object, not a copy, into StoredLocator.
            settings.StoreItems();
            Assert.Same(LocatorsCollection.GetItem(id), item.StoredLocator);

            RegexLocator pasted = new RegexLocator() { Regex = "Y" };
            item.StoredLocator = pasted;
            // ImportNew adds a pasted locator whose id is not yet in the collection and points the
            // settings at it.
            settings.UpdateFromStored(RulePasteLogic.ImportNew);
            Assert.Same(pasted, LocatorsCollection.GetItem(pasted.Id));
            Assert.Equal(pasted.Id, item.LocatorId);

            RegexLocator copy = new RegexLocator() { Id = id, Regex = "Z" };
            item.StoredLocator = copy;
            // ImportAsNew gives a pasted locator with a clashing id a new id, adds it and points
            // at it, leaving the existing locator under the old id unchanged.
            settings.UpdateFromStored(RulePasteLogic.ImportAsNew);
            Assert.NotEqual(id, copy.Id);
            Assert.Equal(copy.Id, item.LocatorId);
            Assert.Same(copy, LocatorsCollection.GetItem(copy.Id));
            Assert.Equal("X", ((RegexLocator)LocatorsCollection.GetItem(id)).Regex);

            copy = new RegexLocator() { Id = id, Regex = "Z" };
            item.StoredLocator = copy;
            // ImportOverwrite replaces the collection's entry under the same id with the pasted
            // object.
            settings.UpdateFromStored(RulePasteLogic.ImportOverwrite);
            Assert.Same(copy, LocatorsCollection.GetItem(id));

            // UnStoreItems clears StoredLocator again.
            settings.UnStoreItems();
            Assert.Null(item.StoredLocator);
        }
    }
}
