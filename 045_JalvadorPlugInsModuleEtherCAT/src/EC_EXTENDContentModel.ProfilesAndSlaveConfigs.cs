/*
 * Models the profile and slave-config sections of an XML content model, plus vendor group types
 * that a profile can refer to. Each Profile holds a chain of value entries over its raw XML;
 * changes to Vid and SlvCfgIndex run callbacks that look up the referenced vendor through the
 * model and the matching SlaveConfig in the root's slave-config collection. A Profile keeps its
 * SlaveConfig's user list current by removing itself from the old config and adding itself to the
 * new one. The two collections create new or cloned entries and give them a free index. Profile
 * validation walks the raw XML children and reports missing, unexpected or clashing elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XmlContentModel;
using System.Xml.Linq;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.Themes;
using Jalvador.BaseLib;
using System.Collections.ObjectModel;
using System.Windows.Resources;
using System.Windows;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EC_EXTENDContentModel : XmlContentModel<EC_EXTENDContentModel>
    {
        #region Internal Classes

        //vendor ----------------------------------------------------------------------------------
        public partial class Vendor : ContainedEntry<VendorCollection, Vendor>, IVendorGroup
        {
            #region Public Methods

            /// <summary>
            /// Explicit interface implementation that forwards expansion state to the base entry,
            /// so vendor groups shown through IVendorGroup use the same flag as the entry itself.
            /// </summary>
            bool IVendorGroup.IsExpanded
            {
                get { return base.IsExpanded; }
                set { base.IsExpanded = value; }
            }

            #endregion Public Methods

            #region Internal Methods

            //return true if the profile refers to this vendor
            private bool IsUsedByProfile(Profile p)
            {
                // The left side is typed as IVendorGroup, so this is a reference comparison: only
                // a profile holding this exact Vendor instance counts.
                return p.Vendor == this;
            }

            #endregion Internal Methods
        }



        //Known vendor (in added vendors file)
        public class KnownVendor : NotifyPropertyChangedBase, IVendorGroup
        {
            /// <summary>
            /// Backing field for IsExpanded; starts false, so a known vendor group is collapsed
            /// until set.
            /// </summary>
            private bool _isExpanded;


            public string Name { get; private set; }

            public string Vid { get; private set; }

            public bool IsExpanded
            {
                get { return _isExpanded; }
                set
                {
                    // Notifies only on a real change, so setting the same value twice raises no
                    // second PropertyChanged.
                    if (_isExpanded != value)
                    {
                        _isExpanded = value;
                        NotifyPropertyChanged("IsExpanded");
                    }
                }
            }

            /// <summary>
            /// Fixed at false, so a known vendor group never offers removal.
            /// </summary>
            public bool CanBeRemoved { get { return false; } }

            public KnownVendor(string name, string vid)
            {
                Name = name;
                Vid = vid;
            }
        }



        //allowed on added vendors file only
        public class UnknownVendor : NotifyPropertyChangedBase, IVendorGroup
        {
            private bool _isExpanded;


            /// <summary>
            /// Always the localized "unknown" text, so unknown vendors differ only by Vid.
            /// </summary>
            public string Name { get { return Jalvador.SharedLibrary.Properties.Localizable.StrUnknown; } }

            public string Vid { get; private set; }

            public bool IsExpanded
            {
                get { return _isExpanded; }
                set
                {
                    if (_isExpanded != value)
                    {
                        _isExpanded = value;
                        NotifyPropertyChanged("IsExpanded");
                    }
                }
            }

            /// <summary>
            /// Fixed at false, as for known vendors.
            /// </summary>
            public bool CanBeRemoved { get { return false; } }

            public UnknownVendor(string vid)
            {
                Vid = vid;
            }
        }



        // Collection of profiles (on 'Root')------------------------------------------------------
        public class ProfileCollection : Level2Collection<ProfileCollection, Profile>
        {
            //create and initialse entries in RawXML from XEleent
            public ProfileCollection(RootEntry container, EntryBase prev) : base(container, prev, "Profiles", "Profile")
            {
                // The collection node's title comes from localized resources, not from the XML.
                Title = Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrProfiles;
            }



            //create a new Profile sub objevt
            protected override Profile CreateSubEntry()
            {
                return new Profile(this);
            }

            /// <summary>
            /// The XElement copy constructor makes a deep copy of the source profile's XML, so the
            /// clone shares no nodes with the original. AddNewSubEntry adds it under the given undo
            /// text and then runs the callback: a clone whose Index has an integer value gets a
            /// fresh index from FindUniqueIndex over the current entries, so it does not clash with
            /// its source. A clone with no integer index keeps none.
            /// </summary>
            public Profile CloneForMe(Profile other)
            {
                var rawXml = new XElement(other.RawXML);
                return AddNewSubEntry(rawXml, Localizable.StrCopyProfile, (clone) =>
                {
                    if (clone.Index.IntValue != null)
                    {
                        clone.Index.IntValue = FindUniqueIndex(Entries);
                    }
                });
            }

            /// <summary>
            /// Creates an empty profile under the undo text and always gives it a free index from
            /// the existing entries.
            /// </summary>
            public Profile AddNew()
            {
                return CreateNewSubEntry(Localizable.StrAddNewProfile, (entry) =>
                {
                    entry.Index.IntValue = FindUniqueIndex(Entries);
                });
            }


        }



        //a single profile
        public class Profile : ContainedEntry<EC_EXTENDContentModel.ProfileCollection, Profile>, IEntryWithIndex
        {
            /// <summary>
            /// Resolved references, updated from the Vid and SlvCfgIndex change callbacks set up in
            /// the constructor rather than stored in the XML.
            /// </summary>
            private IVendorGroup _vendor;
            private SlaveConfig _slaveConfig;


            //vendor isn't metadata in itself - it refers to one
            public IVendorGroup Vendor
            {
                get { return _vendor; }
                set
                {
                    // On a real change, only old and new values that are Vendor entries are told
                    // to raise CanBeRemovedChanged; KnownVendor and UnknownVendor are skipped by
                    // the as-casts. The property notification then goes out, and the model is told
                    // about this profile.
                    if (_vendor != value)
                    {
                        var oldVendor = _vendor;
                        _vendor = value;
                        (oldVendor as Vendor)?.RaiseCanBeRemovedChanged();
                        (value as Vendor)?.RaiseCanBeRemovedChanged();

                        NotifyPropertyChanged(_keyVendor);
                        Model.RaiseProfileVendorChanged(this);
                    }
                }
            }

            /// <summary>
            /// Exposes Index as IIntValueEntry for code that works with any entry that has an
            /// index.
            /// </summary>
            IIntValueEntry IEntryWithIndex.Index { get { return Index; } }

            public IntValueEntry<EC_EXTENDContentModel.Profile> Index { get; }

            public ValueEntry<Profile> Vid { get; }

            public ValueEntry<Profile> Pid { get; }

            public ValueEntry<Profile> Rev { get; }

            public ValueEntry<Profile> Name { get; }

            public IntValueEntry<EC_EXTENDContentModel.Profile> ProfileIndex { get; }

            public ValueEntry<Profile> Atype { get; }

            public ValueEntry<Profile> SlvCfgIndex { get; }

            public SlaveConfig SlaveConfig
            {
                get { return _slaveConfig; }
                private set
                {
                    // The old config loses this profile as a user before the field changes, and
                    // the new config gains it after the notification. A SlaveConfig's users are
                    // therefore the profiles whose SlaveConfig is that config.
                    if (_slaveConfig != value)
                    {
                        if (_slaveConfig != null)
                        {
                            _slaveConfig.RemoveUser(this);
                        }

                        _slaveConfig = value;
                        NotifyPropertyChanged("SlaveConfig");

                        if (_slaveConfig != null)
                        {
                            _slaveConfig.AddUser(this);
                        }
                    }
                }
            }

            /// <summary>
            /// Each value entry gets the one before it as its predecessor, which fixes the child
            /// order Index, Vid, Pid, Rev, Atype, ProfileIndex, Name, SlvCfgIndex. Callbacks get
            /// the old and new text: an Index change retitles the profile, a Vid change resolves
            /// the vendor, and an SlvCfgIndex change resolves the slave config. The other entries
            /// have no callback.
            /// </summary>
            public Profile(ProfileCollection container) : base(container, null, "Profile", false)
            {
                Index = new IntValueEntry<EC_EXTENDContentModel.Profile>(this, null, "Index", (string ov, string nv) => UpdateTitle(nv));
                Vid = new ValueEntry<Profile>(this, Index, _keyVid, (string ov, string nv) => UpdateVendor(nv), true);
                Pid = new ValueEntry<Profile>(this, Vid, _keyPid, null, true);
                Rev = new ValueEntry<Profile>(this, Pid, _keyRev, null, true);
                Atype = new ValueEntry<Profile>(this, Rev, _keyAtype, null, true);
                ProfileIndex = new IntValueEntry<EC_EXTENDContentModel.Profile>(this, Atype, _keyProfileIndex, null);
                Name = new ValueEntry<Profile>(this, ProfileIndex, "Name", null, true);
                SlvCfgIndex = new ValueEntry<Profile>(this, Name, _keySlvCfgIndex, (string ov, string nv) => UpdateSlaveConfig(nv), true);
            }

            private void UpdateTitle(string index)
            {
                // For example, index "3" is placed into the localized profile title format; a null
                // index leaves that slot empty.
                Title = string.Format(Localizable.StrProfile_0_, index);
            }

            public void UpdateVendor(string vid)
            {
                // A null argument falls back to the stored Vid value, so UpdateVendor(null)
                // resolves the vendor again from the current XML. No match gives a Vendor of null,
                // which validation reports.
                Vendor = Model.GetVendorFromVid(vid ?? Vid.Value);
            }

            private void UpdateSlaveConfig(string value)
            {
                // Null clears the link. Otherwise the first slave config whose Index text equals
                // the value is used, and the match is by string. With no match, SlaveConfig
                // becomes null, which validation reports as an invalid SlvCfgIndex.
                SlaveConfig = (value == null) ? null : Model.Root.SlaveConfigs.Entries.FirstOrDefault((sc) => sc.Index.Value == value);
            }

            public override void ValidateContent(List<ICompileCheckEntry> validationProblems)
            {
                // A profile without raw XML adds no problems at all, not even missing-element
                // errors.
                if (RawXML != null)
                {
                    // One flag per expected child. Each flag is passed by ref to CheckDuplicated,
                    // which can record that the element was seen; any flag still false after the
                    // walk produces a missing-element error.
                    bool hasIndex = false, hasName = false, hasVid = false, hasPid = false, hasRev = false, hasAtype = false, hasProfileIndex = false, hasSlvCfgIndex = false;

                    RawXML.EnumChildren((xnChild) =>
                    {
                        if (xnChild is XElement xeChild)
                        {
                            switch (xeChild.Name.LocalName)
                            {
                                case "Index":           CheckDuplicated(validationProblems, ref hasIndex, xeChild, () => 
                                    {
                                        // Reports a clash when another profile in the same
                                        // collection has the same non-null integer index. With two
                                        // profiles at Index 2, each reports the error while
                                        // validating itself, so it appears twice.
                                        if (Container.Entries.Any((p) => p != this && p.Index.IntValue != null && p.Index.IntValue == Index.IntValue))
                                        {
                                            AddProblem(validationProblems, CompileCheckEntryType.Error,
                                                      RawXML, Localizable.StrProfileIndexClash);
                                        }
                                    });
                                                        break;
                                case "Name":            CheckDuplicated(validationProblems, ref hasName, xeChild);           break;
                                case _keyVid:           CheckDuplicated(validationProblems, ref hasVid, xeChild, () => 
                                    {
                                        // A null Vendor here means the Vid text resolved to no
                                        // vendor in the model.
                                        if (Vendor == null)
                                        {
                                            AddProblem(validationProblems, CompileCheckEntryType.Error,
                                                      RawXML, Localizable.StrInvalidVidAssignedToProfile);
                                        }
                                    });
                                                        break;
                                case _keyPid:           CheckDuplicated(validationProblems, ref hasPid, xeChild);           break;
                                case _keyRev:           CheckDuplicated(validationProblems, ref hasRev, xeChild);           break;
                                case _keyAtype:         CheckDuplicated(validationProblems, ref hasAtype, xeChild);         break;
                                case _keyProfileIndex:  CheckDuplicated(validationProblems, ref hasProfileIndex, xeChild);  break;
                                case _keySlvCfgIndex:   CheckDuplicated(validationProblems, ref hasSlvCfgIndex, xeChild, () => 
                                    {
                                        // A null SlaveConfig here means no slave config has an
                                        // Index equal to SlvCfgIndex.
                                        if (SlaveConfig == null)
                                        {
                                            AddProblem(validationProblems, CompileCheckEntryType.Error,
                                                      RawXML, Localizable.StrInvalidSlvCfgIndexAssignedToProfile);
                                        }
                                    });
                                                        break;
                                // Any element name not listed above is reported as unexpected.
                                default:                AddValidationProblem_UnexpectedChildElement(validationProblems, xeChild); break;
                            }
                        }
                        else if (xnChild.NodeType != System.Xml.XmlNodeType.Comment)
                        {
                            AddValidationProblem_UnexpectedChildNode(validationProblems, xnChild);
                        }
                    });

                    if (!hasIndex)      AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrProfileMissingIndex);
                    if (!hasName)       AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrProfileMissingName);
                    if (!hasVid)        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrProfileMissingVid);
                    if (!hasPid)        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrProfileMissingPid);
                    if (!hasRev)        AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrProfileMissingRev);
                    if (!hasAtype)      AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrProfileMissingAtype);
                    if (!hasProfileIndex)   AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrProfileMissingProfileIndex);
                    if (!hasSlvCfgIndex)    AddProblem(validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrProfileMissingSlvCfgIndex);
                }
            }

            public override void Remove()
            {
                // The undo group wraps both steps, so undoing restores the SlvCfgIndex value and
                // the profile together.
                using (new UndoGroupScope(Model.UndoStack, Localizable.StrRemoveProfile))
                {
                    //we know that slave config (if set) will be referenced by this profile so need to remove beforehand
                    SlvCfgIndex.Value = null;
                    Container.RemoveSubEntry(this, Localizable.StrRemoveProfile);
                }
            }

            public override bool IsKnownElement(string name)
            {
                // Must list the same element names handled in ValidateContent's switch.
                return ((name == "Index")
                    || (name == "Name")
                    || (name == _keyVid)
                    || (name == _keyPid)
                    || (name == _keyRev)
                    || (name == _keyAtype)
                    || (name == _keyProfileIndex)
                    || (name == _keySlvCfgIndex));

            }

            public override bool IsSimilar(Profile other)
            {
                if (base.IsSimilar(other))
                {
                    // Needs base similarity plus either the same vendor object or Vid values equal
                    // as hex, Pid values equal as hex, and similar Rev and Atype. Index, Name,
                    // ProfileIndex and SlvCfgIndex are not compared here.
                    if ((Vendor == other.Vendor || AreHexEqual(Vid.Value, other.Vid.Value))
                        && AreHexEqual(Pid.Value, other.Pid.Value)
                        && Rev.IsSimilar(other.Rev)
                        && Atype.IsSimilar(other.Atype))
                    {
                        return true;
                    }
                }

                return false;
            }
        }



        // Slave Configs (on 'Root' (EC_EXTEND node)) ------------------------------------------------------
        public class SlaveConfigCollection : Level2Collection<SlaveConfigCollection, SlaveConfig>
        {
            //create and initialse SlaveConfigs entry in RawXML from XEleent
            public SlaveConfigCollection(RootEntry container, EntryBase prev) : base(container, prev, "SlvCfgs", "SlvCfg")
            {
                // Title comes from localized resources, as for the profile collection.
                Title = Localizable.StrSlaveConfigs;
            }



            //create a new SlaveConfig Sub entry
            protected override SlaveConfig CreateSubEntry()
            {
                return new SlaveConfig(this);
            }

            /// <summary>
            /// Deep-copies the source config's XML and, if the clone has an integer index, gives it
            /// a free one, in the same way as ProfileCollection.CloneForMe.
            /// </summary>
            public SlaveConfig CloneForMe(SlaveConfig other)
            {
                var rawXml = new XElement(other.RawXML);
                return AddNewSubEntry(rawXml, Localizable.StrCopySlaveConfig, (clone) =>
                {
                    if (clone.Index.IntValue != null)
                    {
                        clone.Index.IntValue = FindUniqueIndex(Entries);
                    }
                });
            }

            /// <summary>
            /// Creates an empty slave config under the undo text and always assigns a free index.
            /// </summary>
            public SlaveConfig AddNew()
            {
                return CreateNewSubEntry(Localizable.StrAddNewSlaveConfig, (entry) =>
                {
                    entry.Index.IntValue = FindUniqueIndex(Entries);
                });
            }

        }



        //a single SlaveConfig
        public partial class SlaveConfig : EntryWithUsers<SlaveConfigCollection, SlaveConfig, Profile> , ISimilar<SlaveConfig>, IEntryWithIndex
        {
            /// <summary>
            /// Mailbox protocol value entries, with a flag for whether more than one protocol is
            /// present.
            /// </summary>
            ObservableCollection<ValueEntry<SlaveConfig>> _mbxProtocols;
            bool _multiMbxProtocols;

            /// <summary>
            /// Sub-entries for the ESC configuration, SDO init command list, and receive and
            /// transmit PDO configurations.
            /// </summary>
            EscConfig _escConfig;
            SdoInitCmdList _sdoInitCmdList;
            PdoConfig _rxPdoConfig;
            PdoConfig _txPdoConfig;

            /// <summary>
            /// Exposes Index as IIntValueEntry, as Profile does.
            /// </summary>
            IIntValueEntry IEntryWithIndex.Index { get { return Index; } }

            /// <summary>
            /// The index that a profile's SlvCfgIndex text is matched against when resolving its
            /// slave config.
            /// </summary>
            public IntValueEntry<SlaveConfig> Index { get; }

            public ValueEntry<SlaveConfig> SlaveType { get; }

            public IntValueEntry<SlaveConfig> Axes { get; }

            public IntValueEntry<SlaveConfig> Din { get; }
        }

        #endregion Internal Classes
    }
}
