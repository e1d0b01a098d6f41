/*
 * Validates the root of an EC_EXTEND XML document and defines the entry types for its vendor list
 * and its validation results. RootEntry.ValidateContent walks the root's children and checks each
 * known section through ValidateLevel2, which hands each child element to the EntryBase annotated
 * on it. It then runs cross-section checks that tie each EscCfg's OUTPUTS and INPUTS sync-manager
 * entries to the RxPdo and TxPdo definitions and to the cyclic command of matching slave
 * configurations. Every finding is appended to the one validationProblems list passed down through
 * all these calls. ValidateEntry carries a severity, message and optional line and can open the
 * editor at that line, while VendorCollection and Vendor wrap the Vendors section.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// EC_EXTENDContentModel
    /// </summary>
    /// <remarks>
    /// XMLファイルに書かれた内容をXElementツリーとして展開する。
    /// 個々の要素を表すクラスにはIXmlContentEntryインタフェースを実装させ、
    /// ツリー構造はクラスの参照関係で再現させる。
    /// ミドルウェアの再立ち上げやコマンドの実行のため、XElementとクラスの内容を整合させる
    /// 方法で更新する。このために、XMLファイルのエンコーディング情報は失わず、
    /// それ以外の書式(成形状態)はほぼ保持されなくなる。
    /// </remarks>
    public partial class EC_EXTENDContentModel : XmlContentModel<EC_EXTENDContentModel>
    {
        /// <summary>
        /// ルート要素
        /// </summary>
        public partial class RootEntry : EntryBase
        {
            /// <summary>
            /// Validateする。
            /// </summary>
            /// <param name="validationProblems"></param>
            public override void ValidateContent( List<ICompileCheckEntry> validationProblems )
            {
                // Root-level problems are reported against a fixed line number rather than the
                // element's own position: 1 when the document has an XML declaration, 0 otherwise.
                XElement xe = RawXML;
                int xDeclLin = 0;
                if ( xe.Document.Declaration != null )
                {
                    xDeclLin = 1;
                }

                // The root element name is compared on its local name only, so a namespace on the
                // root does not change the result; a wrong name is Critical, not just an Error.
                if ( xe.Name.LocalName != _keyEtherCAT )
                {
                    AddProblem( validationProblems, CompileCheckEntryType.Critical,
                        xDeclLin,
                        string.Format( Localizable.StrInvalidRootElement_0_, xe.Name ) );
                }
                // Any attribute on the root produces a single Error, however many attributes there
                // are.
                if ( xe.FirstAttribute != null )
                {
                    AddProblem( validationProblems, CompileCheckEntryType.Error, xDeclLin,
                        Localizable.StrUnexpectedAttribute );
                }

                // One flag per section, passed by reference into CheckDuplicated so repeated
                // sections with the same name are tracked across the whole child loop.
                bool hasVersion = false;
                bool hasRxPdos = false;
                bool hasTxPdos = false;
                bool hasSdoLists = false;
                bool hasEscCfgs = false;
                bool hasSlvCfgs = false;
                bool hasProfiles = false;
                bool hasVendors = false;
                xe.EnumChildren( xnChild =>
                {
                    if ( xnChild is XElement xeChild )
                    {
                        // Section names here are matched case-sensitively, whereas ValidateLevel2
                        // matches the names of the children inside a section case-insensitively.
                        switch ( xeChild?.Name.LocalName )
                        {
                            case _keyVersion:
                                // 同じタグを2つ以上置くと簡易モード向けのパーザで読み間違える可能性がある。
                                CheckDuplicated( validationProblems, ref hasVersion, xeChild, () =>
                                {
                                    // System.Version.TryParse needs two to four numeric
                                    // components, so a bare "1" or a value with text fails here
                                    // and the rest of the check is skipped.
                                    if ( !System.Version.TryParse( xeChild.Value, out System.Version ver ) )
                                    {
                                        AddProblem( validationProblems, CompileCheckEntryType.Error, xeChild,
                                            string.Format( Localizable.StrFailedToParseEC_EXTENDVersion, xeChild.Value ) );
                                        return;
                                    }
                                    else
                                    {
                                        // Versions compare component by component, for example 1.2
                                        // is newer than 1.1.5 because the minor part 2 exceeds 1,
                                        // so such a file would be reported as newer than
                                        // _currentVersion.
                                        if ( ver > _currentVersion )
                                        {
                                            AddProblem( validationProblems, CompileCheckEntryType.Error, xeChild,
                                                string.Format( Localizable.StrEC_EXTENDVersionIsNewerThan_0___, _currentVersion ) );
                                        }
                                    }
                                } );
                                break;
                            case _keyRxPdos:
                                // Each list section is validated the same way: a single allowed
                                // child name and at most 64 such children.
                                ValidateLevel2( validationProblems, ref hasRxPdos, xeChild, _keyRxPdo, 64 );
                                break;
                            case _keyTxPdos:
                                ValidateLevel2( validationProblems, ref hasTxPdos, xeChild, _keyTxPdo, 64 );
                                break;
                            case _keySdoInitCmds:
                                ValidateLevel2( validationProblems, ref hasSdoLists, xeChild, _keySdoInitCmd, 64 );
                                break;
                            case _keyEscCfgs:
                                ValidateLevel2( validationProblems, ref hasEscCfgs, xeChild, _keyEscCfg, 64 );
                                break;
                            case _keySlvCfgs:
                                ValidateLevel2( validationProblems, ref hasSlvCfgs, xeChild, _keySlvCfg, 64 );
                                break;
                            case _keyProfiles:
                                ValidateLevel2( validationProblems, ref hasProfiles, xeChild, _keyProfile, 64 );
                                break;
                            case _keyVendors:
                                ValidateLevel2( validationProblems, ref hasVendors, xeChild, _keyVendor, 64 );
                                break;
                            default:
                                // Any element whose name is not one of the eight section keys is
                                // reported; its content is not examined further.
                                AddValidationProblem_UnexpectedChildElement( validationProblems, xeChild );
                                break;
                        }
                    }
                    else
                    {
                        // Comments are allowed between sections; text, processing instructions and
                        // other non-element nodes are reported.
                        if ( xnChild.NodeType != XmlNodeType.Comment )
                        {
                            AddValidationProblem_UnexpectedChildNode( validationProblems, xnChild );
                        }
                    }
                } );
                // The Version section is the only mandatory one; missing list sections raise no
                // problem here.
                if ( !hasVersion )
                {
                    AddProblem( validationProblems, CompileCheckEntryType.Error, xe, Localizable.StrNoVersionTag );
                }
                // Cross-section checks run after the structural pass even when that pass found
                // problems, so consistency errors can appear alongside structural ones.
                ValidateConsistency( validationProblems );
            }

            /// <summary>
            /// Validates one list section: every child element must carry the expected name,
            /// non-element nodes other than comments are reported, and each matching child is
            /// validated by the EntryBase annotated on its XElement.
            /// </summary>
            private static void ValidateLevel2( List<ICompileCheckEntry> validationProblems, ref bool hasElement, XElement xeElement,
                string expectedChildName, int maxChildCount )
            {
                CheckDuplicated( validationProblems, ref hasElement, xeElement, () =>
                {
                    int childCount = 0;
                    xeElement.EnumChildren( xnChild =>
                    {
                        if ( xnChild is XElement xeChild )
                        {
                            if ( xeChild.Name.LocalName.Equals( expectedChildName, System.StringComparison.OrdinalIgnoreCase ) )
                            {
                                // The EntryBase is found through the XElement annotation, so a
                                // child whose element was never bound to an entry object cannot be
                                // validated and is reported as unprocessed instead.
                                var cont = xeChild.Annotation<EntryBase>();
                                // The count is raised before the annotation check, so unprocessed
                                // children still count toward the limit, while wrongly named
                                // children never do.
                                childCount++;
                                if ( cont == null )
                                {
                                    AddValidationProblem_UnprocessedChildElement( validationProblems, xeChild );
                                    return;
                                }
                                else
                                {
                                    cont.ValidateContent( validationProblems );
                                }
                            }
                            else
                            {
                                AddValidationProblem_UnexpectedChildElement( validationProblems, xeChild );
                            }
                        }
                        else
                        {
                            if ( xnChild.NodeType != XmlNodeType.Comment )
                            {
                                AddValidationProblem_UnexpectedChildNode( validationProblems, xnChild );
                            }
                        }
                    } );
                    // The limit is checked once after the loop; with a limit of 64, a section with
                    // 65 matching children gets one Error on the section element, not one per
                    // extra child.
                    if ( childCount > maxChildCount )
                    {
                        AddProblem( validationProblems, CompileCheckEntryType.Error, xeElement,
                            string.Format( Localizable.Str_0_HasMoreThan_1_ChildEntries, xeElement.Name, maxChildCount ) );
                    }
                } );
            }
            /// <summary>
            /// Outputs.
            /// (0)Enable, (2)OUTPUTS, (3)0xnnnn... はチェック済み。
            /// RxPdosであること。コンフィグがされていること。以上。
            /// Inputs
            /// (1)Enable, (2)INPUTS, (3)0xnnnn... はチェック済み。
            /// TxPdosであること。コンフィグがされていること
            /// 
            /// Enable=0の場合は参照するEscCfgsに対応するCmdで一致する
            /// SlaveConfigがあること
            /// (Enable, 1, 2, 3)が同時に1の場合はSlvCfgのLRWがConfigされていること
            /// LRDはSlvCfgの0xnnnn...とEscCfgの0xnnnn...がミスマッチしていないか
            /// エラーメッセージ
            /// SlvCfgのLWRはEscCfgの0xnnnn...とSlvCfgの0xnnnn...と一致しているか
            /// エラーメッセージ
            /// </summary>
            /// <param name="validationProblems"></param>
            private void ValidateConsistency( List<ICompileCheckEntry> validationProblems )
            {
                ValidateEscConfigurationDependencies( validationProblems );
            }

            /// <summary>
            /// For each EscCfg, looks up its OUTPUTS and INPUTS sync-manager entries and checks
            /// them either against the slave configurations' cyclic command (when disabled) or
            /// against the PDO definitions (when enabled).
            /// </summary>
            private void ValidateEscConfigurationDependencies( List<ICompileCheckEntry> validationProblems )
            {
                // Without an EscCfgs section there is nothing to cross-check, so no consistency
                // problem is raised.
                if ( EscConfigs != null )
                {
                    foreach ( var escConfig in EscConfigs.Entries )
                    {
                        // Both enable values start empty, so the LRW check below runs only when
                        // both an OUTPUTS and an INPUTS entry were found and both are enabled.
                        string output_enable = string.Empty;
                        string input_enable = string.Empty;
                        // escConfigIndex と SlaveConfigIndex が一致するか

                        EscEntry escEntryForOutput = escConfig.FindSubEntry( e =>
                        {
                            // Only sub-entries keyed as sync-manager entries are considered, and
                            // the Function text is compared case-insensitively, so "outputs"
                            // matches as well.
                            if ( e.EntryKey == _keySm )
                            {
                                if ( e is EscEntry ee )
                                {
                                    return "OUTPUTS".Equals( ee.Function?.Value, System.StringComparison.OrdinalIgnoreCase );
                                }
                            }
                            return false;
                        } ) as EscEntry;
                        if ( escEntryForOutput != null )
                        {
                            // Outputs
                            output_enable = escEntryForOutput.Enable?.Value ?? "0";
                            // Only the exact string "0" counts as disabled; any other value, such
                            // as "1" or "2", takes the enabled branch.
                            if ( output_enable == "0" )
                            {
                                ValidateSlaveConfigurataionCyclingDataCommand( "LRD",
                                    escConfig.Index?.Value,
                                    Localizable.StrWarningOutputsEnable0CheckCmdLRD,
                                    validationProblems );
                            }
                            else
                            {
                                // The output side fails when the RxPdo collection is absent or not
                                // flagged as RxPdo, has no backing XML, or lacks a PDO with this
                                // EscCfg index that has a non-NULL entry.
                                if ( RxPdoConfigs?.IsRxPdo != true || !RxPdoConfigs.HasRawXML || IsRDONull( escConfig.Index?.Value, RxPdoConfigs ) )
                                {
                                    // (0)Enable, (2)OUTPUTS, (3)0xnnnn... に対応する EtherCAT-<Vendor>-Profile.xml のRxPdos/RxPdo の Name が NULL
                                    AddProblem( validationProblems, CompileCheckEntryType.Error,
                                        escEntryForOutput.GetLineNum(),
                                        Localizable.StrWarningOuputsEnabledNotDefinedInRxPdo );
                                }
                            }
                        }

                        EscEntry escEntryForInput = escConfig.FindSubEntry( e =>
                        {
                            if ( e.EntryKey == _keySm )
                            {
                                if ( e is EscEntry ee )
                                {
                                    return "INPUTS".Equals( ee.Function?.Value, System.StringComparison.OrdinalIgnoreCase );
                                }
                            }
                            return false;
                        } ) as EscEntry;
                        if ( escEntryForInput != null )
                        {
                            // Inputs
                            input_enable = escEntryForInput.Enable?.Value ?? "0";
                            if ( input_enable == "0" )
                            {
                                ValidateSlaveConfigurataionCyclingDataCommand( "LWR",
                                    escConfig.Index?.Value,
                                    Localizable.StrWarningInputsEnable0CheckCmdLWR,
                                    validationProblems );
                            }
                            else
                            {
                                // The null-coalescing default of true means a missing TxPdo
                                // collection is reported; otherwise the collection must not be
                                // flagged as RxPdo, must have backing XML and must define a
                                // non-NULL PDO for this index.
                                if ( ( TxPdoConfigs?.IsRxPdo ?? true ) || !TxPdoConfigs.HasRawXML || IsRDONull( escConfig.Index?.Value, TxPdoConfigs ) )
                                {
                                    // (1)Enable(1), (2)INPUTS, (3)0xnnnn... に対応する EtherCAT-<Vendor>-Profile.xml のTxPdos/TxPdo の Name が NULL
                                    AddProblem( validationProblems, CompileCheckEntryType.Error,
                                        escEntryForInput.GetLineNum(),
                                        Localizable.StrWarningInputsEnabledNotDefinedInTxPdo );
                                }
                            }
                        }
                        // Both sides must be exactly "1"; with outputs at "1" and inputs at "2",
                        // neither this check nor the disabled-side checks run.
                        if ( output_enable == "1" && input_enable == "1" )
                        {
                            // Unlike the single-side checks above, the LRW check is skipped
                            // entirely when the EscCfg has no Index value.
                            if ( escConfig.Index?.Value != null )
                            {
                                ValidateSlaveConfigurataionCyclingDataCommand( "LRW",
                                    escConfig.Index.Value,
                                    Localizable.StrWarningCheckSlaveConfigurationCmdLRW,
                                    validationProblems );
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Returns true when a non-blank index has no PDO with that index containing at least
            /// one non-NULL entry; a blank or null index always yields false, so it is never
            /// reported as missing.
            /// </summary>
            static bool IsRDONull( string idx, PdoConfigCollection pdoConfig )
            {
                bool isNull = false;
                if ( !string.IsNullOrWhiteSpace( idx ) )
                {
                    isNull = true;
                    // Indexes are compared as exact strings, so for example "3" and "03" do not
                    // match. If the only PDO with Index "3" has entries that are all IsNULL,
                    // isNull stays true.
                    foreach ( PdoConfig p in pdoConfig.Entries )
                    {
                        if ( p.Index?.Value == idx )
                        {
                            // Several PDOs may share an index; the first one with any non-NULL
                            // entry ends the search.
                            if ( p.Entries.Any( sItem =>
                            {
                                return !sItem.IsNULL;
                            }
                            ) )
                            {
                                isNull = false;
                                // Nameが NULL 以外がヒットすれば成功
                                break;
                            }
                        }
                    }
                }
                return isNull;
            }

            /// <summary>
            /// Reports an Error on each slave configuration that refers to the given EscCfg index
            /// but whose cyclic command differs from the expected one, including slave
            /// configurations with no CyclicData or Cmd at all.
            /// </summary>
            private void ValidateSlaveConfigurataionCyclingDataCommand( string cmd, string escConfIdx, string msg, List<ICompileCheckEntry> validationProblems )
            {
                // 0xnnnn...がマッチしているかの検査
                // Slaveconfig の 0xnnnn... EscCfg の 0xnnnn... 
                if ( string.IsNullOrWhiteSpace( cmd ) ||
                    SlaveConfigs?.Entries == null )
                {
                    // Without a SlaveConfigs section there is nothing to compare, so no problem is
                    // raised.
                    return;
                }
                foreach ( SlaveConfig slaveConfig in SlaveConfigs.Entries )
                {
                    // Plain string equality: a null escConfIdx matches slave configurations whose
                    // EscCfgIndex is also missing.
                    if ( slaveConfig.EscCfgIndex?.Value == escConfIdx )
                    {
                        if ( slaveConfig.CyclicData?.Cmd?.Value != cmd )
                        {
                            AddProblem( validationProblems, CompileCheckEntryType.Error,
                                slaveConfig.GetLineNum(),
                                msg );
                        }
                    }
                }
            }

            /// <summary>
            /// Removeする。
            /// </summary>
            public override void Remove()
            {
                // The root cannot be removed; callers get NotSupportedException with a localized
                // message.
                throw new System.NotSupportedException( Localizable.StrCanNotRemoveRootElementOfTheFile );
            }

            public override bool IsKnownElement( string name )
            {
                // These eight names are the sections the root accepts, the same set handled by the
                // switch in ValidateContent.
                return name == _keyVersion ||
                    name == _keyRxPdos ||
                    name == _keyTxPdos ||
                    name == _keySdoInitCmds ||
                    name == _keyEscCfgs ||
                    name == _keySlvCfgs ||
                    name == _keyProfiles ||
                    name == _keyVendors;
            }

            public override bool HasUnknownContentInside()
            {
                // Combines the base check with each section collection's; the || chain stops at
                // the first collection that reports unknown content.
                return base.HasUnknownContentInside() ||
                    Vendors.HasUnknownContentInside() ||
                    Profiles.HasUnknownContentInside() ||
                    SlaveConfigs.HasUnknownContentInside() ||
                    EscConfigs.HasUnknownContentInside() ||
                    SdoInitCmdLists.HasUnknownContentInside() ||
                    RxPdoConfigs.HasUnknownContentInside() ||
                    TxPdoConfigs.HasUnknownContentInside();
            }

            /// <summary>
            /// Each collection property is get-only and stands for one section of the document; the
            /// consistency checks read RxPdoConfigs, TxPdoConfigs, EscConfigs and SlaveConfigs.
            /// </summary>
            public PdoConfigCollection RxPdoConfigs { get; }
            public PdoConfigCollection TxPdoConfigs { get; }
            public SdoInitCmdListCollection SdoInitCmdLists { get; }
            public EscConfigCollection EscConfigs { get; }
            public SlaveConfigCollection SlaveConfigs { get; }
            public ProfileCollection Profiles { get; }
            public VendorCollection Vendors { get; }

            /// <summary>
            /// Holds objects of mixed types, so consumers must check each item's runtime type.
            /// </summary>
            public ObservableCollectionEx<object> VendorsAndProfiles { get; }

            #region DummyProfileForVendor stuff
            /// <summary>
            /// Wraps a Vendor as an EntryBase built on the vendor's model with a fixed key; it
            /// cannot be validated or removed, as both overrides throw NotSupportedException.
            /// </summary>
            private class DummyProfileForVendor : EntryBase
            {
                public Vendor Vendor { get; }
                public override void ValidateContent( List<ICompileCheckEntry> validationProblems )
                {
                    throw new System.NotSupportedException();
                }

                public override void Remove()
                {
                    throw new System.NotSupportedException();
                }
                public DummyProfileForVendor( Vendor vendor ) : base( vendor.Model, null, null, "dummyKey" )
                {
                    Vendor = vendor;
                }
                /// <summary>
                /// These members are declared with new and return null, so code that reads them
                /// through a DummyProfileForVendor reference gets null instead of profile data.
                /// </summary>
                public new ProfileCollection Container { get { return null; } }
                public new IntValueEntry<Profile> Index { get { return null; } }
                public new ValueEntry<Profile> Vid { get { return null; } }
                public new ValueEntry<Profile> Pid { get { return null; } }
                public new ValueEntry<Profile> Rev { get { return null; } }
                public new ValueEntry<Profile> Name { get { return null; } }
                public new IntValueEntry<Profile> ProfileIndex { get { return null; } }
                public new ValueEntry<Profile> Atype { get { return null; } }
                public new ValueEntry<Profile> SlvCfgIndex { get { return null; } }
                public new SlaveConfig SlaveConfig { get { return null; } }
            }
            #endregion
        }

        /// <summary>
        /// 検証結果を表すクラス
        /// </summary>
        [DebuggerDisplay( "{Type} [{Line}]:{Info}" )]
        public class ValidateEntry : ICompileCheckEntry, ILocationPresentation
        {
            /// <summary>
            /// Stays null when no line was given; Line and the DocumentLocation text both come from
            /// it.
            /// </summary>
            private int? _line = null;

            public CompileCheckEntryType Type { get; private set; }
            public string Info { get; private set; }

            /// <summary>
            /// The icon key comes from the EC_EXTEND item descriptor singleton and the document
            /// name is fixed, so every ValidateEntry points at the item named "EC_EXTEND".
            /// </summary>
            public ResourceKey DocumentIconKey { get { return EC_EXTENDItemDescriptor.Instance.IconKey; } }
            public string DocumentName { get { return "EC_EXTEND"; } }

            public object DocumentLocation { get; private set; }
            public DataTemplate DocumentLocationTemplate { get { return null; } }
            public int? Line { get { return _line; } }

            public ValidateEntry( CompileCheckEntryType type, string info, int? line = null )
            {
                this.Type = type;
                this._line = line;
                if ( line.HasValue )
                {
                    // The location is shown as the line number in parentheses, for example "(12)";
                    // with no line it stays null.
                    this.DocumentLocation = $"({line.Value})";
                }
                this.Info = info;
            }
            /// <summary>
            /// EtherCAT_EXTENDエディタを開き、行を表示する。
            /// </summary>
            /// <returns>失敗した場合、falseを返す。</returns>
            public bool Select()
            {
                var mainWindow = MPSingletons.MainWindow;
                // Nothing can be shown unless a project is loaded and is a real project.
                if ( mainWindow.Project != null && mainWindow.Project.IsProject )
                {
                    var item = mainWindow.Project.FindItemByName<EC_EXTENDItem>( DocumentName );
                    if ( item != null )
                    {
                        var docCtrl = mainWindow.HasOpenedDocumentFor( item );
                        IDocumentControl docControl = null;
                        if ( docCtrl == null )
                        {
                            // When the item is not open yet, the editor is created from a
                            // hibernation that carries the target line in its EditorOpenArgs, so
                            // the jump happens as part of opening.
                            var hCont = Singleton<EC_EXTENDGuidedEditorControl.HibernationManager>.Instance.CreateHibernation( item, new EditorOpenArgs( EditorOpenArgs.Purpose.View, _line ) );
                            if ( hCont != null )
                            {
                                docControl = mainWindow.OpenDocumentContent( hCont, true, false );
                            }
                        }
                        else
                        {
                            // For an already open document, nothing happens when the entry has no
                            // line.
                            if ( _line != null )
                            {
                                docControl = docCtrl.Content;
                                if ( docControl != null )
                                {
                                    if ( docControl is EC_EXTENDXmlTextEditorControl textEditorControl )
                                    {
                                        // The caret is moved to the start of the stored line by a
                                        // CaretPos that sets only Line.
                                        textEditorControl.TextEditor.GotoPosition( new Jalvador.SharedLibrary.TextEditing.CaretPos() { Line = _line.Value } );
                                        return true;
                                    }
                                    else if ( docControl is EC_EXTENDGuidedEditorControl guided2EditorControl )
                                    {
                                        // The guided editor shows the entry on that line instead
                                        // of moving a caret.
                                        guided2EditorControl.ShowEntryOnLine( _line.Value );
                                    }
                                }
                            }
                        }
                    }
                }
                return false;
            }

            public void AttemptTarget( IDocumentControl dc )
            {
            }
        }
        /// <summary>
        /// ベンダコレクション
        /// </summary>
        public class VendorCollection : Level2Collection<VendorCollection, Vendor>
        {
            /// <summary>
            /// The base collection is given the section name "Vendors" and the child name "Vendor".
            /// </summary>
            public VendorCollection( RootEntry container, EntryBase prev )
                : base( container, prev, "Vendors", "Vendor" )
            {

            }

            /// <summary>
            /// Called by the base collection to create the entry object for a Vendor child.
            /// </summary>
            protected override Vendor CreateSubEntry()
            {
                return new Vendor( this );
            }

            /// <summary>
            /// 新しいベンダを追加する。
            /// </summary>
            /// <param name="name"></param>
            /// <param name="vid"></param>
            /// <returns></returns>
            public Vendor AddNewVendor( string name, string vid )
            {
                // Builds a Vendor element with Name first and then Vid; the values are placed as
                // given, with no format check here.
                var xe = new XElement( _keyVendor, new XElement( "Name", name ), new XElement( _keyVid, vid ) );
                // The new element goes through AddNewSubEntry, together with the localized
                // add-vendor text.
                return AddNewSubEntry( xe, Localizable.StrAddVendor, null );
            }

            /// <summary>
            /// 指定したエントリのコピーを追加する。
            /// </summary>
            /// <param name="other"></param>
            /// <returns></returns>
            public Vendor CloneForMe( Vendor other )
            {
                // The XElement copy constructor makes a deep copy of the element, so the new
                // vendor does not share XML nodes with the source vendor.
                var xe = new XElement( other.RawXML );
                return AddNewSubEntry( xe, Localizable.StrCopyVendor, null );
            }
        }

        public partial class Vendor : ContainedEntry<VendorCollection, Vendor>, IVendorGroup
        {
            /// <summary>
            /// 編集可能なVID値
            /// </summary>
            public new string Vid { get { return EntryVid.Value; } }
            /// <summary>
            /// VID要素
            /// </summary>
            public ValueEntry<Vendor> EntryVid { get; }
            /// <summary>
            /// 編集可能なNAME値
            /// </summary>
            public new string Name { get { return EntryName.Value; } }
            /// <summary>
            /// NAME要素
            /// </summary>
            public ValueEntry<Vendor> EntryName { get; }
            /// <summary>
            /// A vendor may be removed only while no profile refers to it; this scans every profile
            /// on each read.
            /// </summary>
            public bool CanBeRemoved
            {
                get
                {
                    // Profiles are matched by reference to this Vendor object, not by VID or name.
                    return !Model.Root.Profiles.Entries.Any( p => p.Vendor == this );
                }
            }
            /// <summary>
            /// Sets up the VID entry first and the Name entry second, with EntryVid passed as the
            /// Name entry's previous entry, and starts the vendor expanded.
            /// </summary>
            public Vendor( VendorCollection container )
                : base( container, null, "Vendor", false )
            {
                EntryVid = new ValueEntry<Vendor>( this, null, _keyVid, null, true );
                EntryName = new ValueEntry<Vendor>( this, EntryVid, "Name", null, true );
                IsExpanded = true;
            }

            /// <summary>
            /// CanBeRemoved is computed, so nothing raises its change notification by itself; code
            /// that adds or removes profiles must call this to refresh bindings.
            /// </summary>
            public void RaiseCanBeRemovedChanged()
            {
                NotifyPropertyChanged( "CanBeRemoved" );
            }
            /// <summary>
            /// Validates a single Vendor element: exactly the Vid and Name children are expected,
            /// and a vendor without backing XML is not checked at all.
            /// </summary>
            public override void ValidateContent( List<ICompileCheckEntry> validationProblems )
            {
                if ( RawXML != null )
                {
                    bool hasVid = false;
                    bool hasName = false;
                    RawXML.EnumChildren( xnChild =>
                    {
                        if ( xnChild is XElement xeChild )
                        {
                            switch ( xeChild.Name.LocalName )
                            {
                                case _keyVid:
                                    // The action is empty because presence is all that matters
                                    // here; CheckDuplicated still tracks repeats through the flag.
                                    CheckDuplicated( validationProblems, ref hasVid, xeChild, () =>
                                    {
                                        // 検出済み
                                        return;
                                    } );
                                    break;
                                case "Name":
                                    CheckDuplicated( validationProblems, ref hasName, xeChild, () =>
                                    {
                                        // 検出済み
                                        return;
                                    } );
                                    break;
                                default:
                                    AddValidationProblem_UnexpectedChildElement( validationProblems, xeChild );
                                    break;
                            }
                        }
                        else
                        {
                            // Unlike the root and list sections, every non-element node here,
                            // comments included, is reported.
                            AddValidationProblem_UnexpectedChildNode( validationProblems, xnChild );
                        }
                    } );
                    if ( !hasVid )
                    {
                        // A missing VID is Critical, while a missing Name is only an Error.
                        AddProblem( validationProblems, CompileCheckEntryType.Critical, RawXML, Localizable.StrVendorDefinitionMissingVid );
                    }
                    if ( !hasName )
                    {
                        AddProblem( validationProblems, CompileCheckEntryType.Error, RawXML, Localizable.StrVendorDefinitionMissingName );
                    }
                }
            }

            public override void Remove()
            {
                // Removal goes through the owning collection with a localized remove-vendor text.
                Container.RemoveSubEntry( this, Localizable.StrRemoveVendor );
            }

            public override bool IsKnownElement( string name )
            {
                return name == "Name" || name == _keyVid;
            }

            /// <summary>
            /// Two vendors are similar when the base test holds, their VIDs are equal as hex values
            /// by AreHexEqual rather than as plain strings, and their Name entries are similar.
            /// </summary>
            public override bool IsSimilar( Vendor other )
            {
                return base.IsSimilar( other ) &&
                    AreHexEqual( EntryVid.Value, other.EntryVid.Value ) &&
                    EntryName.IsSimilar( other.EntryName );
            }
        }
    }
}
