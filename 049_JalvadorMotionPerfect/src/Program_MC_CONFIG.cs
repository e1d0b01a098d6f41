/*
 * Treats an MC_CONFIG project item as a list of configuration parameters that can be read from its
 * file, written back, sent to the controller and checked against the controller's Ethernet
 * settings. SynchronizeMetadata runs EthernetSettingsMismatchDetector. The detector reads
 * parameters through ReadParameters and fetches the controller's IP_ADDRESS, IP_GATEWAY and
 * IP_NETMASK on a worker thread. On a mismatch it asks the user and may rewrite the file through
 * WriteParameters. WriteParameters saves the file, transfers it to the controller and calls
 * RaiseCodeFileChanged, which compares the file's write time with _lastWriteTime. The Editor
 * property holds the open document control that PrepareForProjectCheck saves and
 * CloseOpenedContentEditors closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using Pelrorix.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Interfaces = Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.MC_CONFIG;
using Jalvador.SharedLibrary.Text;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.MotionPerfect.Editor.MC_CONFIG;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    public class Program_MC_CONFIG : Program, IMCConfigReader, IMCConfigWriter, ISingleEditorEditable
    {
        #region Initialization

        static Program_MC_CONFIG()
        {
            // The static constructor runs once before first use, so the drag-drop mapping for this
            // type is registered before any instance exists.
            DragDropManager.AddDragDropMapping(DragDropManager.RootContainerGroupType, typeof(Program_MC_CONFIG));
        }

        /// <summary>
        /// Find/replace offers the full set of code scopes for this item.
        /// </summary>
        public override Interfaces.IFindReplaceScopeEntryCollection<Interfaces.FindReplaceContentScope> SupportedContentScopes { get; } = FindReplaceContentScopeEntryCollection.AllScopesCode;

        #endregion

        #region Construction

        internal Program_MC_CONFIG(IProject p, FixedSuffixItemDescriptor descriptor, string name)
            : base(p, descriptor, name)
        {
        }

        #endregion

        #region Parameter editing

        /// <summary>
        /// Static factory, so a parameter editor can be built for a project without an existing
        /// Program_MC_CONFIG instance.
        /// </summary>
        public static IMCConfigParameterEditor CreateParameterEditor(IProject project)
        {
            return new MCConfigParameterEditor(project);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// MC_CONFIG never supports breakpoints.
        /// </summary>
        public override Boolean BreakpointsSupported { get { return false; } }

        /// <summary>
        /// The base check runs first. A null args counts as not cancelled. Only an editor
        /// implementing IDocumentEditor with unsaved changes is saved, so a project check sees the
        /// edited content on disk.
        /// </summary>
        public override void PrepareForProjectCheck(UserCancelEventArgs args)
        {
            base.PrepareForProjectCheck(args);
            if (args == null || !args.Cancel)
            {
                if (Editor is IDocumentEditor)
                {
                    IDocumentEditor documentEditor = Editor as IDocumentEditor;
                    if (documentEditor.IsModified)
                    {
                        documentEditor.SaveDocument(false);
                    }
                }
            }
        }

        /// <summary>
        /// The args are not consulted. Only the container of the single tracked editor is closed,
        /// and nothing happens when no editor or container is set.
        /// </summary>
        public override void CloseOpenedContentEditors(UserCancelEventArgs args)
        {
            if (_activeEditor != null)
            {
                if (_activeEditor.Container != null)
                {
                    _activeEditor.Container.Close();
                }
            }
        }

        #endregion

        #region Public methods

        public IDocumentControl Editor
        {
            get => _activeEditor;
            set
            {
                // The change notification is raised only when a different control is assigned, so
                // reassigning the same editor fires no event.
                if (_activeEditor != value)
                {
                    _activeEditor = value;
                    NotifyPropertyChanged(nameof(Editor));
                }
            }
        }

        #endregion

        #region Check IP Network settings consistency

        private class EthernetSettingsMismatchDetector
        {
            /// <summary>
            /// A value that parses as an IP address is rewritten in IPAddress.ToString form. The
            /// later ordinal comparison with the controller then compares canonical text. Null
            /// parameters and unparseable values are left unchanged.
            /// </summary>
            private static void UnifyIPValueFormat(IMCConfigParameter ipParam)
            {
                if (ipParam != null && IPAddress.TryParse(ipParam.Value, out IPAddress ip))
                {
                    ipParam.Value = ip.ToString();
                }
            }

            /// <summary>
            /// Throws ApplicationException if any controller read fails or is cancelled, so callers
            /// see a communication failure as an exception, not a silent skip.
            /// </summary>
            public static void Run(Program_MC_CONFIG file, IController c)
            {
                // The parameters are materialized into a list so entries can be removed and the
                // same list written back later.
                List<IMCConfigParameter> parameters = file.ReadParameters().ToList();
                IMCConfigParameter paramIP = null, paramSubNet = null, paramGateway = null;
                // Names match case-insensitively. If a name appears more than once, the last
                // occurrence is kept.
                foreach (var param in parameters)
                {
                    if (string.Equals(param.Name, "IP_ADDRESS", StringComparison.OrdinalIgnoreCase))
                        paramIP = param;
                    else
                    if (string.Equals(param.Name, "IP_NETMASK", StringComparison.OrdinalIgnoreCase))
                        paramSubNet = param;
                    else
                    if (string.Equals(param.Name, "IP_GATEWAY", StringComparison.OrdinalIgnoreCase))
                        paramGateway = param;
                }

                // A file with none of the three network settings needs no controller query at all.
                if (paramIP == null && paramSubNet == null && paramGateway == null)
                    return;

                UnifyIPValueFormat(paramIP);
                UnifyIPValueFormat(paramSubNet);
                UnifyIPValueFormat(paramGateway);

                String controllerIP = null, controllerSubNet = null, controllerGateway = null;
                // The Ethernet requirement applies only when the file sets IP_ADDRESS. A file with
                // only a netmask or gateway still queries the controller over any connection type.
                if (paramIP != null && !(c.ConnectionSettings is ConnectionSettingsEthernet))
                    return;

                // The same command timeout limits each of the three reads and the whole threaded
                // operation.
                int timeoutMS = c.ConnectionSettings.TimeoutCommand;
                string operationError = null;
                try
                {
                    // The reads are chained: each starts only if the previous one succeeded. The
                    // first failure stores the error or cancel reason and stops. When all three
                    // succeed, the controller values are set and operationError stays null.
                    CancelableOperation.ExecuteInThread(oc =>
                    {
                        var ipInfo = new SystemVariable.Info_t("IP_ADDRESS");
                        oc.InitTimeout(timeoutMS);
                        if (SystemVariable.ExecuteGet(c.CommandQueue, ipInfo, null, oc))
                        {
                            controllerIP = ipInfo.value;
                            var gwInfo = new SystemVariable.Info_t("IP_GATEWAY");
                            oc.InitTimeout(timeoutMS);
                            if (SystemVariable.ExecuteGet(c.CommandQueue, gwInfo, null, oc))
                            {
                                controllerGateway = gwInfo.value;
                                var snInfo = new SystemVariable.Info_t("IP_NETMASK");
                                oc.InitTimeout(timeoutMS);
                                if (SystemVariable.ExecuteGet(c.CommandQueue, snInfo, null, oc))
                                {
                                    controllerSubNet = snInfo.value;
                                    return;
                                }
                                operationError = oc.ErrorStringOrCancelReason();
                                return;
                            }
                            operationError = oc.ErrorStringOrCancelReason();
                            return;
                        }
                        operationError = oc.ErrorStringOrCancelReason();
                    },
                    new TimeoutCommunicationsContext(),
                    timeoutMS);
                }
                catch (Exception e)
                {
                    operationError = e.Message;
                }
                // Exceptions from the thread helper and read failures end up on the same path. The
                // comparison below never runs on partially fetched values.
                if (operationError != null)
                {
                    throw new ApplicationException(operationError);
                }

                if ((paramIP != null && !string.Equals(paramIP.Value, controllerIP))
                    || (paramSubNet != null && !string.Equals(paramSubNet.Value, controllerSubNet))
                    || (paramGateway != null && !string.Equals(paramGateway.Value, controllerGateway)))
                {
                    // KeepCurrent is the fallback when the dialog yields no content, so the file
                    // stays as it is.
                    Jalvador.MotionPerfect.Editor.MC_CONFIG.MC_CONFIG_IPResolveAction.Action action = Jalvador.MotionPerfect.Editor.MC_CONFIG.MC_CONFIG_IPResolveAction.Action.KeepCurrent;
                    CancelableOperation.ExecuteInUIContext(oc =>
                    {
                        MC_CONFIG_IPResolveAction content = null;
                        MPMessageBox.Show(MainWindow.Instance, m =>
                        {
                            m.outlook = MPMessageBox.Outlook.Warning;
                            m.content = content = new MC_CONFIG_IPResolveAction(m.dlg.TaskDialogWindow,
                                file.DisplayName, 
                                controllerIP, controllerSubNet, controllerGateway, 
                                paramIP, paramSubNet, paramGateway);
                            m.button = TaskDialogButton.Cancel;
                            m.header = StringTable.TitleIPParametersMismatch;
                        });
                        if (content != null)
                            action = content.UserChoice;
                    },
                    500);
                    // do the action
                    bool modified = false;
                    // RemoveSettings clears the three entries and drops them from the list, so the
                    // rewritten file omits them. UpdateFromController copies the controller's
                    // values into the entries the file already has. Any other choice leaves
                    // modified false and writes nothing.
                    switch (action)
                    {
                        case Jalvador.MotionPerfect.Editor.MC_CONFIG.MC_CONFIG_IPResolveAction.Action.RemoveSettings:
                            {
                                if (paramIP != null)
                                {
                                    paramIP.Value = null;
                                    parameters.Remove(paramIP);
                                }
                                if (paramSubNet != null)
                                {
                                    paramSubNet.Value = null;
                                    parameters.Remove(paramSubNet);
                                }
                                if (paramGateway != null)
                                {
                                    paramGateway.Value = null;
                                    parameters.Remove(paramGateway);
                                }
                                modified = true;
                            }
                            break;
                        case Jalvador.MotionPerfect.Editor.MC_CONFIG.MC_CONFIG_IPResolveAction.Action.UpdateFromController:
                            {
                                if (paramIP != null)
                                {
                                    paramIP.Value = controllerIP;
                                }
                                if (paramSubNet != null)
                                {
                                    paramSubNet.Value = controllerSubNet;
                                }
                                if (paramGateway != null)
                                {
                                    paramGateway.Value = controllerGateway;
                                }
                                modified = true;
                            }
                            break;
                    }

                    if (modified)
                    {
                        // Writing also transfers the file to the controller and raises the
                        // code-file-changed notification.
                        file.WriteParameters(parameters.Select(p => p));
                    }
                }
                // The subnet check runs whether or not a mismatch was shown. gatewayInMC_CONFIG
                // records whether the gateway came from the file and is passed to the warning
                // message.
                bool gatewayInMC_CONFIG = false;
                if (paramGateway != null || paramIP != null)
                {
                    IPAddress ipSubnet = null;
                    // For each of the three values, the file's entry is preferred when present and
                    // IsComplete. Otherwise the controller's non-empty value is used, and an
                    // unparseable value leaves the address null.
                    if (paramSubNet != null && paramSubNet.IsComplete(null))
                        IPAddress.TryParse(paramSubNet.Value, out ipSubnet);
                    else if (controllerSubNet != null && !string.IsNullOrEmpty(controllerSubNet))
                        IPAddress.TryParse(controllerSubNet, out ipSubnet);

                    IPAddress ipIP = null;
                    if (paramIP != null && paramIP.IsComplete(null))
                        IPAddress.TryParse(paramIP.Value, out ipIP);
                    else if (controllerIP != null && !string.IsNullOrEmpty(controllerIP))
                        IPAddress.TryParse(controllerIP, out ipIP);

                    IPAddress ipGateway = null;
                    if (paramGateway != null && paramGateway.IsComplete(null))
                    {
                        gatewayInMC_CONFIG = true;
                        IPAddress.TryParse(paramGateway.Value, out ipGateway);
                    }
                    else if ((controllerGateway != null) && !string.IsNullOrEmpty(controllerGateway))
                        IPAddress.TryParse(controllerGateway, out ipGateway);

                    // All three addresses must be known, otherwise no subnet warning can be
                    // computed.
                    if (ipSubnet != null && ipGateway != null && ipIP != null)
                    {
                        var subnetBytes = ipSubnet.GetAddressBytes();
                        var ipBytes = ipIP.GetAddressBytes();
                        var gatewayBytes = ipGateway.GetAddressBytes();
                        // Equal byte lengths mean all three share an address family, so the masks
                        // can be compared byte by byte.
                        if (subnetBytes.Length == gatewayBytes.Length && gatewayBytes.Length == ipBytes.Length)
                        {
                            for (int i = 0; i < subnetBytes.Length; ++i)
                            {
                                if ((subnetBytes[i] & ipBytes[i]) != (subnetBytes[i] & gatewayBytes[i]))
                                {
                                    CancelableOperation.ExecuteInUIContext(
                                        oc => MPMessageBox.Show(MainWindow.Instance, m =>
                                        {
                                            m.outlook = MPMessageBox.Outlook.Warning;
                                            m.content = new IPSubNetMismatchMessage(file.DisplayName, gatewayInMC_CONFIG, ipIP, ipGateway);
                                            m.button = TaskDialogButton.OK;
                                            m.header = StringTable.TitleIPSubnetMismatch;
                                        }),
                                        500);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region IMCConfigReader

        /// <summary>
        /// A missing file yields an empty list rather than an error. The iterator is disposed when
        /// this method returns.
        /// </summary>
        public IEnumerable<IMCConfigParameter> ReadParameters()
        {
            if (File.Exists(FileNameAndPath))
            {
                using (LineIteratorFile li = new LineIteratorFile(FileNameAndPath))
                {
                    return ReadParameters(li);
                }
            }
            else
                return new List<IMCConfigParameter>();

        }

        /// <summary>
        /// Parsing is delegated to the shared parameter parser, with null as its second argument.
        /// </summary>
        private static IEnumerable<IMCConfigParameter> ReadParameters(ILineIterator li)
        {
            return MCConfigParameterBase.Parse(li, null);
        }

        #endregion

        #region IMCConfigWriter

        /// <summary>
        /// The file is overwritten rather than appended. A failed transfer is logged as a warning
        /// and not thrown. The logged text is the transfer error string when there is one,
        /// otherwise a formatted message naming the item.
        /// </summary>
        public void WriteParameters(IEnumerable<IMCConfigParameter> parameters)
        {
            using (StreamWriter writer = new StreamWriter(FileNameAndPath, false))
                MCConfigParameterBase.Format(parameters, writer);
            // The IgnoreSnapshot flag is set on this transfer.
            TransferToControllerContext toc = new TransferToControllerContext(TransferToControllerFlags.IgnoreSnapshot);
            if (!Controller.TransferToController(this, toc))
            {
                Logger.LogMessage(LogMessageType.Warning, toc.error?.ErrorString ?? string.Format(SharedLibrary.Properties.Localizable.StrFailedToTransfer_0_ToController, ItemName), LogMessageSystemInfo.MemoryInfo);
            }
            RaiseCodeFileChanged(this);
        }

        #endregion

        /// <summary>
        /// Last seen write time of the file in ticks. Zero means no time has been recorded yet.
        /// </summary>
        private long _lastWriteTime;

        /// <summary>
        /// The first call only records the write time. A later call with a different time marks the
        /// controller's MC_CONFIG as modified. For example, stored ticks 100 and new ticks 250 set
        /// the flag, and 250 becomes the stored value. A write made by WriteParameters also changes
        /// the time, so it counts the same way once a time has been recorded.
        /// </summary>
        public override void RaiseCodeFileChanged(object sender)
        {
            bool modifiedExternally = false;
            string fileName = FileNameAndPath;
            if (File.Exists(fileName))
            {
                DateTime dtNew = File.GetLastWriteTime(fileName);
                modifiedExternally = _lastWriteTime != 0L && _lastWriteTime != dtNew.Ticks;
                _lastWriteTime = dtNew.Ticks;
            }
            if (modifiedExternally)
            {
                // Only a concrete Controller exposes SetIsModifiedMC_CONFIG. Other IController
                // implementations are not flagged.
                if (Controller is Controller c)
                    c.SetIsModifiedMC_CONFIG();
            }
            base.RaiseCodeFileChanged(sender);
        }

        public override void FindAll(IFindReplaceTextParams search, List<Interfaces.IFindReplaceResult> matches, ICommunicationsContext operationContext)
        {
        }

        #region Properties

        /// <summary>
        /// The base synchronization runs first. The Ethernet check runs for every action except
        /// SetProjectPath, and its ApplicationException on a communication failure propagates to
        /// the caller.
        /// </summary>
        public override void SynchronizeMetadata(IController c, ProjectItemSyncAction action)
        {
            base.SynchronizeMetadata(c, action);
            Controller controller = c as Controller;
            if (action != ProjectItemSyncAction.SetProjectPath)
            {
                Program_MC_CONFIG.EthernetSettingsMismatchDetector.Run(this, controller);
            }
        }
        #endregion

        #region Fields

        /// <summary>
        /// Backing field for Editor, also read directly by CloseOpenedContentEditors.
        /// </summary>
        IDocumentControl _activeEditor;

        #endregion
    }
}
