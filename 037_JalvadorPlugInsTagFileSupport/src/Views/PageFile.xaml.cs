/*
 * Runs the last step of an export wizard: when the dialog finishes, it walks each selected and
 * visible variable binding and writes the result to the chosen file. Nested members, bit-field
 * types and arrays are expanded into one entry per element along the way. FindAllMembers recurses
 * through member trees, building a dotted parent name, and hands each leaf to AppendContent, which
 * formats it for the chosen HMI format. Text formats accumulate in a StringBuilder that is passed
 * down and are saved as GB2312 text; the XINJE format instead fills the exportData list, which is
 * deduplicated and saved as an xlsx sheet. The page allows moving on only once a file name is set,
 * and it opens a save dialog on activation when none is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using LogicExtensions;
using Pelrorix.Windows.Controls;
using Jalvador.PlugIns.TagFileSupport.DataModels;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.PlugIns.TagFileSupport.Views
{
    public partial class PageFile : WizardPageBase
    {
        /// <summary>
        /// Reads the shared wizard context back from DataContext, hiding the base Context; the
        /// as-cast yields null if DataContext holds another type, and the methods here dereference
        /// it without a check.
        /// </summary>
        public new ExportWizard.Context Context => DataContext as ExportWizard.Context;

        // for export to excel
        private List<XINJEDataModel> exportData = new List<XINJEDataModel>();


        /// <summary>
        /// Takes the wizard and its shared context; the export itself runs from the Finish event
        /// hooked here, not from page navigation.
        /// </summary>
        public PageFile(WizardDialog dialog, ExportWizard.Context context)
            : base(SharedLibrary.Properties.Localizable.StrExport, Properties.Localizable.StrExportDescription,
                  dialog)
        {
            // Set before InitializeComponent so the XAML bindings created there resolve against
            // the export context from the start.
            DataContext = context;
            InitializeComponent();
            dialog.Finish += OnDialogFinish;
        }

        /// <summary>
        /// Builds the whole export when the wizard finishes. It writes a header for the formats
        /// that have one, passes each selected item through FindAllMembers, then saves by format.
        /// On an exception it reports the error and leaves DialogResult unset.
        /// </summary>
        private void OnDialogFinish(object sender, EventArgs e)
        {
            try
            {
                var contents = new StringBuilder();
                // Only Estun and Estun2 get a column header line; Weinview files start directly
                // with data, and XINJE ignores this builder altogether.
                switch (Context.FormatSelectedIndex)
                {
                    case HMITypeEnum.Estun:
                        contents.AppendLine("Sn,LabelName,DeviceAlias,RegName,RegisterTypes,StationNo,IsUseStationNoIndex," +
                            "MainAddress,SubAddress,BlockAddress,IsUseBlockAddressIndex,UseWordAsBit,StationAddressDeviceAlias," +
                            "StationAddressRegName,StationAddressRegisterTypes,StationAddressStationNo,StationAddressMainAddress," +
                            "StationAddressBlockAddress,BlockAddressDeviceAlias,BlockAddressRegName,BlockAddressRegisterTypes," +
                            "BlockAddressStationNo,BlockAddressMainAddress,BlockAddressBlockAddress,PlcId,StationAddressPlcId," +
                            "BlockAddressPlcId,Version");
                        break;
                    case HMITypeEnum.Estun2:
                        contents.AppendLine("LabelName,RegName,RegisterTypes,ArrayDimension,StringLength,MainAddress,SubAddress");
                        break;
                }

                // Hidden items are skipped even when selected. Each item's DisplayName travels
                // down unchanged because Estun2 prefixes it to every label.
                foreach (var t in Context.Selection.Where(t => t.IsSelected && t.IsVisible))
                    FindAllMembers(Context, Context.FormatSelectedIndex, t.BindingInfo, t.DisplayName, ref contents);

                switch (Context.FormatSelectedIndex)
                {
                    case HMITypeEnum.Weinview:
                        // Weinview text is written exactly as built, with no duplicate removal.
                        File.WriteAllText(Context.FileName, contents.ToString(), Encoding.GetEncoding("GB2312"));
                        break;
                    case HMITypeEnum.XINJE:
                        // remove duplicate values from export_data
                        var temp = exportData.Where((x, index) =>
                            exportData.FindIndex(z => z.LabelName.Equals(x.LabelName) && z.DataType.Equals(x.DataType) && z.RegisterAddress.Equals(x.RegisterAddress)) == index).ToList();
                        // Npoi.Mapper writes the deduplicated models to the chosen .xlsx path, in
                        // a sheet named by the localized address-label string.
                        new Npoi.Mapper.Mapper().Save(Context.FileName, temp, Properties.Localizable.StrAddressLabel, true);
                        break;
                    default:
                        // remove duplicate values
                        var final_result = contents.ToString().Split('\n').ToList().Distinct().ToList();
                        // Example on Windows: "H\r\nA\r\nA\r\n" splits into H\r, A\r, A\r and an
                        // empty tail. Distinct keeps H\r, A\r and the tail, stripping gives H, A
                        // and empty, and the join yields "H\r\nA\r\n", still ending in a newline.
                        final_result = final_result.Select(x => x.Replace("\r", String.Empty)).ToList();
                        var final_string = string.Join(Environment.NewLine, final_result);
                        File.WriteAllText(Context.FileName, final_string, Encoding.GetEncoding("GB2312"));
                        break;
                }

                // Publishes the saved path on ExportWizard; this is reached only when the write
                // above did not throw.
                ExportWizard.FileName = Context.FileName;
                // Setting DialogResult to true ends the wizard as successful.
                Wizard.DialogResult = true;
            }
            catch(Exception ex)
            {
                // Reports the failure against the wizard window; DialogResult is left unset on
                // this path.
                MPErrorReport.ReportError(Wizard, SharedLibrary.Properties.Localizable.StrError, ex);
            }
        }

        /// <summary>
        /// Determines if the forward navigation button is enabled.
        /// </summary>
        /// <remarks>
        /// Navigation to the next page is only enabled if the project path is set.
        /// </remarks>
        public override bool CanMoveToNextPage
        {
            get
            {
                // Ignores the flag held by the base page: forward movement depends solely on a
                // non-empty Context.FileName, so clearing the file name disables it at once.
                return !string.IsNullOrEmpty(Context.FileName);
            }
            set
            {
                // This is an assignment, not a comparison: it stores value in the base flag and
                // then tests the stored value, so passing true shows the finish prompt and false
                // clears it.
                if (base.CanMoveToNextPage = value)
                    PromptText = Properties.Localizable.FinishPrompt;
                else
                    PromptText = String.Empty;

            }
        }

        /// <summary>
        /// Refreshes the prompt from the file-name check and, when no file has been chosen yet,
        /// opens the save dialog straight away; the null sender and arguments do no harm because
        /// the handler ignores them.
        /// </summary>
        public override void OnActivatePage()
        {
            if (CanMoveToNextPage)
                PromptText = Properties.Localizable.FinishPrompt;
            else
                PromptText = String.Empty;

            if (string.IsNullOrEmpty(Context.FileName))
                btnBrowse_Click(null, null);
        }

        /// <summary>
        /// Clearing FileName makes the next activation open the save dialog again and blocks
        /// forward movement until a file is chosen.
        /// </summary>
        public override void OnResetPage()
        {
            base.OnResetPage();
            Context.FileName = string.Empty;
        }

        /// <summary>
        /// Shared by the browse button and OnActivatePage; it ignores its arguments.
        /// </summary>
        void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            GetFileName();
        }

        /// <summary>
        /// Asks for the target path with a save dialog whose filter matches the format: .xlsx for
        /// XINJE and .CSV otherwise. Cancelling stores an empty name, which turns the forward check
        /// off. It then notifies bindings so CanMoveToNextPage is read again.
        /// </summary>
        private void GetFileName()
        {
            var dialog = new FileSaveDialog("CSV export")
            {
                Filter = @"CSV files|*.CSV"
            };

            // The CSV dialog built above is replaced for XINJE because that format is saved
            // through Npoi.Mapper as a workbook, not as text.
            if (Context.FormatSelectedIndex.Equals(HMITypeEnum.XINJE))
            {
                dialog = new FileSaveDialog("xlsx export")
                {
                    Filter = @"xlsx files|*.xlsx"
                };
            }

            // ShowDialog returns a nullable bool, so comparing it with true treats both false and
            // null as a cancel.
            if (dialog.ShowDialog() == true)
            {
                Context.FileName = dialog.FileName;
            }
            else
            {
                Context.FileName = string.Empty;
            }

            // The prompt here follows the flag stored in the base page, not the file-name test of
            // the overriding getter.
            if (base.CanMoveToNextPage)
                PromptText = Properties.Localizable.FinishPrompt;
            else
                PromptText = String.Empty;

            // Raises the change by name so anything bound to CanMoveToNextPage re-reads the
            // overridden getter, which now reflects the new FileName.
            NotifyPropertyChanged("CanMoveToNextPage");
        }

        /// <summary>
        /// Walks a binding tree depth first. A node with Members is a container: each child is
        /// visited with a parent name built from this node. A node without Members is a leaf and is
        /// written through AppendContent, after being expanded bit by bit if its data type names a
        /// bit-field type. parentName carries the dotted prefix; AppendContent adds the leaf's own
        /// last path segment later.
        /// </summary>
        private void FindAllMembers(ExportWizard.Context context, HMITypeEnum format, VariableBindingInfo bindingInfo, string displayName, ref StringBuilder content, string parentName = null)
        {
            try
            {
                // A non-null but empty Members list still counts as a container, so nothing is
                // written for it.
                if (bindingInfo.Members != null)
                {
                    foreach (var a in bindingInfo.Members)
                    {
                        // temp starts as the inherited prefix and is then rebuilt from the names.
                        // Substring after LastIndexOf('/') keeps the last path segment, or the
                        // whole name when there is no '/', because LastIndexOf then returns -1.
                        var temp = String.IsNullOrEmpty(parentName) ? String.Empty : parentName;
                        if (String.IsNullOrEmpty(parentName))
                        {
                            if (String.IsNullOrEmpty(a.Dimensions))
                            {
                                // Top level, member without dimensions: a leaf child gets only
                                // this node's last segment as its prefix, since AppendContent adds
                                // the leaf's name, while a container child gets segment.member.
                                // Example: node Global/Motor with leaf Speed gives prefix Motor
                                // and label Motor.Speed.
                                temp = a.Members == null ? $"{bindingInfo.VariableName.Substring(bindingInfo.VariableName.LastIndexOf('/') + 1)}" : $"{bindingInfo.VariableName.Substring(bindingInfo.VariableName.LastIndexOf('/') + 1)}.{a.VariableName}";

                            }
                            else
                            {
                                // Top level, member with dimensions: a leaf child again gets this
                                // node's last segment, but a container child starts over from its
                                // own VariableName and drops this node's segment.
                                temp = a.Members == null ? $"{bindingInfo.VariableName.Substring(bindingInfo.VariableName.LastIndexOf('/') + 1)}" : $"{a.VariableName}";
                            }
                        }
                        else
                        {
                            // Nested level without dimensions: a leaf child keeps the inherited
                            // prefix unchanged, while a container child appends its own last
                            // segment, so prefix Motor with container Axis becomes Motor.Axis.
                            if (String.IsNullOrEmpty(a.Dimensions))
                            {
                                if (a.Members != null)
                                {
                                    temp += $".{a.VariableName.Substring(a.VariableName.LastIndexOf('/') + 1)}";
                                }
                            }
                            else
                            {
                                // Nested level with dimensions: temppp is the child's last
                                // segment. A leaf child gets prefix.temppp, and a container child
                                // appends .temppp unless the prefix already equals it, so prefix
                                // Axis with child Axis stays Axis rather than becoming Axis.Axis.
                                var temppp = a.VariableName.Substring(a.VariableName.LastIndexOf('/') + 1);
                                temp = a.Members == null ? $"{temp}.{temppp}" : temp + (temp.Equals(temppp) ? string.Empty : $".{a.VariableName.Substring(a.VariableName.LastIndexOf('/')+1)}");
                            }
                        }
                        

                        // Recurses with the rebuilt prefix while displayName passes through
                        // untouched. An exception thrown in a child call is caught inside that
                        // call, so later siblings here are still visited.
                        FindAllMembers(context, format, a, displayName, ref content, temp);
                    }
                }
                else
                {
                    // Leaf case: the project's global type list is searched for a bit-field type
                    // whose DisplayName equals this leaf's DataType, and the first match is used
                    // below.
                    if (context.Project.GlobalData.Types.Any(t => t is DataTypeBitField && t.DisplayName.Equals(bindingInfo.DataType)))
                    {
                        var a = (DataTypeBitField)context.Project.GlobalData.Types.First(t => t is DataTypeBitField && t.DisplayName.Equals(bindingInfo.DataType));
                        if (a.HasMembers)
                            foreach (DataTypeBitFieldMember member in a.Members)
                            {
                                // Each bit becomes its own entry, named by the member name or,
                                // when that is empty, by its bit number.
                                var ln = member.Name.IsNullOrEmpty() ? member.Bit.ToString() : member.Name;
                                
                                // The region is switched to its bit form by plain replacement of
                                // every occurrence, and other regions keep their binding. Example:
                                // leaf X bound to VR(10), with bit 3 named Run, becomes a BOOL
                                // entry X.Run bound to VR_BIT(10).3.
                                var addr = bindingInfo.Binding;
                                if (bindingInfo.Binding.Contains("VR"))
                                {
                                    addr = bindingInfo.Binding.Replace("VR", "VR_BIT");
                                }
                                else if (bindingInfo.Binding.Contains("TABLE"))
                                {
                                    addr = bindingInfo.Binding.Replace("TABLE", "TABLE_BIT");
                                }
                                // The synthetic entry keeps the leaf's dimensions, string length
                                // and members, and it is flagged as a bit field so AppendContent
                                // places array indexes before the bit name.
                                var t = new VariableBindingInfo($"{bindingInfo.VariableName}.{ln}", $"{addr}.{member.Bit}", "BOOL", bindingInfo.Dimensions, bindingInfo.StringLength, bindingInfo.Members);
                                AppendContent(context, format, t, displayName, ref content, parentName, true);
                            }
                        else
                        {
                            // A bit-field type with no members is written like an ordinary leaf.
                            AppendContent(context, format, bindingInfo, displayName, ref content, parentName);
                        }
                    }
                    else
                    {
                        AppendContent(context, format, bindingInfo, displayName, ref content, parentName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures while naming or looking up types are shown as a message through the
                // main window. The remaining siblings at this level are skipped, but the other
                // selected items are still processed.
                var mw = MPSingletons.MainWindow;
                mw.RunTryCatchBlock(() =>
                {
                    MPMessageBox.Show(MPMessageBox.Outlook.x2, mw.Window, Properties.Localizable.StrException, ex.Message);
                });
            }

        }

        /// <summary>
        /// Turns one leaf binding into export entries for the chosen format. The binding is parsed
        /// as REGION(address) with an optional .bit suffix, and the region is renamed per format.
        /// Arrays listed in Dimensions are expanded into one entry per element, with the address
        /// stepped by one or by StringLength. Text formats append lines to content; XINJE adds
        /// models to exportData.
        /// </summary>
        private void AppendContent(ExportWizard.Context context, HMITypeEnum format, VariableBindingInfo bindingInfo, string displayName, ref StringBuilder content, string parentName = null, bool isBitField = false)
        {
            try{
                var addr = bindingInfo.Binding;
                // A non-empty prefix gets its joining dot here; a null or empty one adds nothing
                // when interpolated.
                parentName = String.IsNullOrEmpty(parentName) ? parentName : $"{parentName}.";
                // Both branches build the same text: the prefix plus the last '/' segment of the
                // variable name. Example: prefix Motor.Axis and name G/Speed give
                // Motor.Axis.Speed.
                var lindName = format != HMITypeEnum.XINJE ? $"{parentName}{bindingInfo.VariableName.Substring(bindingInfo.VariableName.LastIndexOf('/') + 1)}" : $"{parentName}{bindingInfo.VariableName.Substring(bindingInfo.VariableName.LastIndexOf('/') + 1)}";

                // Estun2 labels are qualified by the selected item's display name, so Page1 and
                // Motor.Speed give Page1/Motor.Speed.
                lindName = format.Equals(HMITypeEnum.Estun2) ? $"{displayName}/{lindName}" : lindName;

                // Only the Estun rows use this suffixed name; Weinview overwrites it with the bare
                // name, and XINJE reads context.DeviceName directly.
                var deviceName = $"{context.DeviceName}{Properties.Localizable.DeviceName}";
                // Everything before the first '(' is the register region. For a binding without
                // '(', IndexOf returns -1, Substring throws, and the catch reports it.
                var region = addr.Substring(0, addr.IndexOf('('));
                // An entry counts as a bit if its type is BOOL in any letter case or its region
                // contains BIT; everything else is a double word.
                var dataType = bindingInfo.DataType.ToUpper().Equals("BOOL") || region.ToUpper().Contains("BIT") ? "Bit" : "Dword";

                if (format.Equals(HMITypeEnum.Estun) || format.Equals(HMITypeEnum.Weinview))
                {
                    // Estun and Weinview spellings: BIT and TABLE become Bit and Table, any VR
                    // region holding a bit becomes VR_INT_Bit, and a plain Table holding a bit
                    // becomes Table_Bit. Examples: VR_BIT gives VR_INT_Bit, TABLE_BIT gives
                    // Table_Bit and is left alone by the last step, and TABLE with type BOOL gives
                    // Table_Bit.
                    region = region?.Replace("BIT", "Bit").Replace("TABLE", "Table");
                    region = (region.Contains("VR") && dataType.Equals("Bit")) ? "VR_INT_Bit" : region;
                    region = region.Equals("Table") && dataType.Equals("Bit") ? $"{region}_Bit" : region;
                }
                // rename those variables to be exported to excel
                else if (format.Equals(HMITypeEnum.XINJE))
                {
                    // XINJE names: Dword becomes Word, then _BIT becomes _INT and TABLE becomes
                    // Table, in that order, so VR_BIT gives VR_INT and TABLE_BIT gives Table_INT.
                    dataType = dataType.Equals("Bit") ? "Bit" : "Word";
                    region = region.Replace("_BIT", "_INT").Replace("TABLE", "Table");
                }
                // The base address is the text between the last '(' and the last ')'; for
                // VR_BIT(10).3 that is 10. Array loops and the XINJE scalar int.Parse it, so
                // non-numeric text throws there, while the text-format scalar rows copy it
                // verbatim.
                var value = addr.Substring(addr.LastIndexOf("(") + 1, addr.LastIndexOf(')') - addr.LastIndexOf('(') - 1);
                // The bit offset is the integer after the last '.', or 0 when there is no '.';
                // VR_BIT(10).3 gives 3 and VR(10) gives 0.
                var offset = addr.Split('.').Count() > 1 ? int.Parse(addr.Split('.').Last()) : 0;

                // The raw region as written in the binding, before any renaming; only Estun2 rows
                // use it.
                var addrRegion = addr.Substring(0, bindingInfo.Binding.IndexOf('('));

                var dataTypeForArray = bindingInfo.DataType;
                var dims = bindingInfo.Dimensions;
                // Dimensions is a comma list such as 2,3. With none, the list is null, so
                // dimslist?.Count is null and each format falls to its single-entry default; four
                // or more dimensions also land there.
                var dimslist = String.IsNullOrEmpty(dims) ? null : dims.Split(',').ToList();

                var strLength = bindingInfo.StringLength;
                // Running element index across the nested loops of 2D and 3D arrays, in row-major
                // order, while 1D loops use i instead. It starts at 0 on every call.
                var count = 0;
                switch (format)
                {
                    // Estun rows fill the 28 header columns in order: empty Sn, label, device,
                    // region, Bit or Dword, station 1, the main address, and the offset as sub
                    // address. Block address is 0, the constant 9564 sits in the PlcId column and
                    // 1 in Version, and the other columns stay empty.
                    case HMITypeEnum.Estun:
                        switch (dimslist?.Count)
                        {
                            case 1:
                                    for (int i = 0; i < int.Parse(dimslist[0]); i++)
                                    {
                                        // For a bit-field entry the index goes before the last
                                        // '.', so X.Run becomes X[2].Run; otherwise it is
                                        // appended, giving X[2].
                                        var label = isBitField ? lindName.Insert(lindName.LastIndexOf('.'), $"[{i}]") : $"{lindName}[{i}]";
                                        // With a string length, each element spans that many
                                        // registers: base 100, length 10 and i 2 give 120.
                                        // Otherwise consecutive elements are one apart. 1D labels
                                        // are written unquoted.
                                        if (strLength > 0)
                                            content.AppendLine($"{String.Empty}," +
                                                $"{label}," +
                                                $"{deviceName}," +
                                                $"{region}," +
                                                $"{dataType}," +
                                                $"1,FALSE," +
                                                $"{int.Parse(value) + i * strLength}," +
                                                $"{offset},0,FALSE,FALSE,{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"9564," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"1");

                                        else
                                            content.AppendLine($"{String.Empty}," +
                                                $"{label}," +
                                                $"{deviceName}," +
                                                $"{region}," +
                                                $"{dataType}," +
                                                $"1,FALSE," +
                                                $"{int.Parse(value) + i}," +
                                                $"{offset},0,FALSE,FALSE,{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"9564," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"1");
                                    }

                                    break;
                            case 2:
                                    for (int i = 0; i < int.Parse(dimslist[0]); i++)
                                    {
                                        for (int j = 0; j < int.Parse(dimslist[1]); j++)
                                        {
                                            var label = isBitField ? lindName.Insert(lindName.LastIndexOf('.'), $"[{i},{j}]") : $"{lindName}[{i},{j}]";
                                            // 2D labels are quoted because [i,j] contains a comma,
                                            // which would otherwise split the CSV field. Addresses
                                            // use count: dims 2,3 at base 100 put [1,0] at count
                                            // 3, giving 103, or 100 + 3 x length when there is a
                                            // string length.
                                            if (strLength > 0)
                                                content.AppendLine($"{String.Empty}," +
                                                $"\"{label}\"," +
                                                $"{deviceName}," +
                                                $"{region}," +
                                                $"{dataType}," +
                                                $"1,FALSE," +
                                                $"{int.Parse(value) + count * strLength}," +
                                                $"{offset},0,FALSE,FALSE,{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"9564," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"1");
                                            else
                                            content.AppendLine($"{String.Empty}," +
                                                $"\"{label}\"," +
                                                $"{deviceName}," +
                                                $"{region}," +
                                                $"{dataType}," +
                                                $"1,FALSE," +
                                                $"{int.Parse(value) + count}," +
                                                $"{offset},0,FALSE,FALSE,{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"9564," +
                                                $"{String.Empty}," +
                                                $"{String.Empty}," +
                                                $"1");

                                        count++;
                                        }
                                    }

                                    break;
                            case 3:
                                    for (int i = 0; i < int.Parse(dimslist[0]); i++)
                                    {
                                        for (int j = 0; j < int.Parse(dimslist[1]); j++)
                                        {
                                            for (int k = 0; k < int.Parse(dimslist[2]); k++)
                                            {
                                                var label = isBitField ? lindName.Insert(lindName.LastIndexOf('.'), $"[{i},{j},{k}]") : $"{lindName}[{i},{j},{k}]";

                                                // 3D follows the same scheme: dims 2,2,2 put [1,0,1]
                                                // at count 1x4 + 0x2 + 1 = 5.
                                                if (strLength > 0)
                                                    content.AppendLine($"{String.Empty}," +
                                                        $"\"{label}\"," +
                                                        $"{deviceName}," +
                                                        $"{region}," +
                                                        $"{dataType}," +
                                                        $"1,FALSE," +
                                                        $"{int.Parse(value) + count * strLength}," +
                                                        $"{offset},0,FALSE,FALSE,{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"9564," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"1");
                                                else
                                                    content.AppendLine($"{String.Empty}," +
                                                        $"\"{label}\"," +
                                                        $"{deviceName}," +
                                                        $"{region}," +
                                                        $"{dataType}," +
                                                        $"1,FALSE," +
                                                        $"{int.Parse(value) + count}," +
                                                        $"{offset},0,FALSE,FALSE,{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"9564," +
                                                        $"{String.Empty}," +
                                                        $"{String.Empty}," +
                                                        $"1");

                                                count++;
                                            }
                                        }
                                    }

                                    break;
                            default:
                                    // Scalar or unsupported rank: one quoted row, with the address
                                    // text copied without parsing.
                                    content.AppendLine($"{String.Empty}," +
                                                    $"\"{lindName}\"," +
                                                    $"{deviceName}," +
                                                    $"{region}," +
                                                    $"{dataType}," +
                                                    $"1,FALSE," +
                                                    $"{value}," +
                                                    $"{offset},0,FALSE,FALSE,{String.Empty}," +
                                                    $"{String.Empty}," +
                                                    $"{String.Empty}," +
                                                    $"{String.Empty}," +
                                                    $"{String.Empty}," +
                                                    $"{String.Empty}," +
                                                    $"{String.Empty}," +
                                                    $"{String.Empty}," +
                                                    $"{String.Empty}," +
                                                    $"{String.Empty}," +
                                                    $"{String.Empty}," +
                                                    $"{String.Empty}," +
                                                    $"9564," +
                                                    $"{String.Empty}," +
                                                    $"{String.Empty}," +
                                                    $"1");

                                break;
                        }
                        break;
                    case HMITypeEnum.Weinview:
                        // Weinview rows carry the bare device name, quoted in each row.
                        deviceName = context.DeviceName;
                        var change_len = string.Empty;
                        // An INT data type gets _INT appended to the already renamed region, so VR
                        // becomes VR_INT.
                        if (bindingInfo.DataType.ToUpper().Equals("INT"))
                        {
                            region += $"_INT";
                        }

                        // For regions containing Bit, the bit offset is appended to the word
                        // address as two digits: address 10 with offset 3 is written 1003, and
                        // offset 12 gives 1012. Other regions append nothing.
                        if (region.Contains("Bit"))
                        {
                            change_len = offset.ToString().PadLeft(2, '0');
                        }

                        switch (dimslist?.Count)
                        {
                            case 1:
                                    for (int i = 0; i < int.Parse(dimslist[0]); i++)
                                    {
                                        var label = isBitField ? lindName.Insert(lindName.LastIndexOf('.'), $"[{i}]") : $"{lindName}[{i}]";
                                        // Bit-field elements use count, which equals i in this
                                        // loop, plus the two-digit bit suffix. A plain element
                                        // with a string length steps by that length and gets no
                                        // suffix.
                                        if (isBitField)
                                            content.AppendLine($"{label},\"{deviceName}\",{region},{int.Parse(value) + count}{change_len},,不指定");
                                        else
                                        {
                                            if (strLength > 0)
                                                content.AppendLine($"{label},\"{deviceName}\",{region},{int.Parse(value) + i * strLength},,不指定");

                                            else
                                                content.AppendLine($"{label},\"{deviceName}\",{region},{int.Parse(value) + i}{change_len},,不指定");
                                        }
                                        count++;
                                    }

                                    break;
                            case 2:
                                    for (int i = 0; i < int.Parse(dimslist[0]); i++)
                                    {
                                        for (int j = 0; j < int.Parse(dimslist[1]); j++)
                                        {
                                            var label = isBitField ? lindName.Insert(lindName.LastIndexOf('.'), $"[{i},{j}]") : $"{lindName}[{i},{j}]";
                                            // With a string length, the row steps by count x
                                            // length and drops the bit suffix, even for bit
                                            // fields; otherwise bit-field and plain elements get
                                            // identical text.
                                            if (strLength > 0)
                                                content.AppendLine($"\"{label}\",\"{deviceName}\",{region},{int.Parse(value) + count * strLength},,不指定");
                                            else
                                            {
                                                if (isBitField)
                                                    content.AppendLine($"\"{label}\",\"{deviceName}\",{region},{int.Parse(value) + count}{change_len},,不指定");
                                                else
                                                    content.AppendLine($"\"{label}\",\"{deviceName}\",{region},{int.Parse(value) + count}{change_len},,不指定");
                                            }

                                        count++;
                                        }
                                    }

                                    break;
                            case 3:
                                    for (int i = 0; i < int.Parse(dimslist[0]); i++)
                                    {
                                        for (int j = 0; j < int.Parse(dimslist[1]); j++)
                                        {
                                            for (int k = 0; k < int.Parse(dimslist[2]); k++)
                                            {
                                                // Same rules as the 2D case, with count running over
                                                // all three indexes.
                                                var label = isBitField ? lindName.Insert(lindName.LastIndexOf('.'), $"[{i},{j},{k}]") : $"{lindName}[{i},{j},{k}]";

                                                if (strLength > 0)
                                                    content.AppendLine($"\"{label}\",\"{deviceName}\",{region},{int.Parse(value) + count * strLength},,不指定");
                                                else
                                                {
                                                    if (isBitField)
                                                        content.AppendLine($"\"{label}\",\"{deviceName}\",{region},{int.Parse(value) + count}{change_len},,不指定");
                                                    else
                                                        content.AppendLine($"\"{label}\",\"{deviceName}\",{region},{int.Parse(value) + count}{change_len},,不指定");

                                                }

                                                count++;
                                            }
                                        }
                                    }

                                    break;
                            default:
                                // Scalar: the address text is written verbatim, followed by any
                                // bit suffix; the last two columns are an empty field and fixed
                                // text.
                                content.AppendLine($"\"{lindName}\",\"{deviceName}\",{region},{value}{change_len},,不指定");
                                break;
                        }
                        break;
                    // this part will convert an array of variable into many arrays
                    // in order to let hmi software simulator to run 
                    case HMITypeEnum.XINJE:
                        // Each entry becomes an XINJEDataModel instead of a text line. Word
                        // entries get Offset -1 and ByteCount 2, bit entries keep their offset and
                        // ByteCount 1, and DataFormat is fixed to Unsigned.
                        switch (dimslist?.Count)
                        {
                            case 1:
                                    for (int i = 0; i < int.Parse(dimslist[0]); i++)
                                    {
                                        var label = isBitField ? lindName.Insert(lindName.LastIndexOf('.'), $"[{i}]") : $"{lindName}[{i}]";
                                        // Addresses follow the same scheme as the text formats:
                                        // base + i, or base + i x string length.
                                        if (strLength > 0)
                                        {
                                            exportData.Add(new XINJEDataModel()
                                            {
                                                LabelName = label ?? "",
                                                Description = String.Empty,
                                                DeviceName = context.DeviceName,
                                                DeviceType = "JALVADOR MODBUS TCP",
                                                RegisterName = region,
                                                RegisterAddress = int.Parse(value) + i * strLength,
                                                Offset = dataType.Equals("Word") ? -1 : offset,
                                                ByteCount = dataType.Equals("Word") ? 2 : 1,
                                                DataType = dataType,
                                                DataFormat = "Unsigned"
                                            });
                                        }
                                        else
                                        {
                                            exportData.Add(new XINJEDataModel()
                                            {
                                                LabelName = label ?? "",
                                                Description = String.Empty,
                                                DeviceName = context.DeviceName,
                                                DeviceType = "JALVADOR MODBUS TCP",
                                                RegisterName = region,
                                                RegisterAddress = int.Parse(value) + i,
                                                Offset = dataType.Equals("Word") ? -1 : offset,
                                                ByteCount = dataType.Equals("Word") ? 2 : 1,
                                                DataType = dataType,
                                                DataFormat = "Unsigned"
                                            });
                                        }
                                    }

                                    break;
                            case 2:
                                    for (int i = 0; i < int.Parse(dimslist[0]); i++)
                                    {
                                        for (int j = 0; j < int.Parse(dimslist[1]); j++)
                                        {
                                            // 2D and 3D use count for the address; repeats are
                                            // removed later in OnDialogFinish by label, type and
                                            // address only.
                                            var label = isBitField ? lindName.Insert(lindName.LastIndexOf('.'), $"[{i},{j}]") : $"{lindName}[{i},{j}]";
                                            if (strLength > 0)
                                            {
                                                exportData.Add(new XINJEDataModel()
                                                {
                                                    LabelName = label ?? "",
                                                    Description = String.Empty,
                                                    DeviceName = context.DeviceName,
                                                    DeviceType = "JALVADOR MODBUS TCP",
                                                    RegisterName = region,
                                                    RegisterAddress = int.Parse(value) + count * strLength,
                                                    Offset = dataType.Equals("Word") ? -1 : offset,
                                                    ByteCount = dataType.Equals("Word") ? 2 : 1,
                                                    DataType = dataType,
                                                    DataFormat = "Unsigned"
                                                });
                                            }
                                            else
                                            {
                                                exportData.Add(new XINJEDataModel()
                                                {
                                                    LabelName = label ?? "",
                                                    Description = String.Empty,
                                                    DeviceName = context.DeviceName,
                                                    DeviceType = "JALVADOR MODBUS TCP",
                                                    RegisterName = region,
                                                    RegisterAddress = int.Parse(value) + count,
                                                    Offset = dataType.Equals("Word") ? -1 : offset,
                                                    ByteCount = dataType.Equals("Word") ? 2 : 1,
                                                    DataType = dataType,
                                                    DataFormat = "Unsigned"
                                                });
                                            }

                                            count++;
                                        }
                                    }
                                    break;
                            case 3:
                                    for (int i = 0; i < int.Parse(dimslist[0]); i++)
                                    {
                                        for (int j = 0; j < int.Parse(dimslist[1]); j++)
                                        {
                                            for (int k = 0; k < int.Parse(dimslist[2]); k++)
                                            {
                                                var label = isBitField ? lindName.Insert(lindName.LastIndexOf('.'), $"[{i},{j},{k}]") : $"{lindName}[{i},{j},{k}]";

                                                if (strLength > 0)
                                                {
                                                    exportData.Add(new XINJEDataModel()
                                                    {
                                                        LabelName = label ?? "",
                                                        Description = String.Empty,
                                                        DeviceName = context.DeviceName,
                                                        DeviceType = "JALVADOR MODBUS TCP",
                                                        RegisterName = region,
                                                        RegisterAddress = int.Parse(value) + count * strLength,
                                                        Offset = dataType.Equals("Word") ? -1 : offset,
                                                        ByteCount = dataType.Equals("Word") ? 2 : 1,
                                                        DataType = dataType,
                                                        DataFormat = "Unsigned"
                                                    });
                                                }
                                                else
                                                {
                                                    exportData.Add(new XINJEDataModel()
                                                    {
                                                        LabelName = label ?? "",
                                                        Description = String.Empty,
                                                        DeviceName = context.DeviceName,
                                                        DeviceType = "JALVADOR MODBUS TCP",
                                                        RegisterName = region,
                                                        RegisterAddress = int.Parse(value) + count,
                                                        Offset = dataType.Equals("Word") ? -1 : offset,
                                                        ByteCount = dataType.Equals("Word") ? 2 : 1,
                                                        DataType = dataType,
                                                        DataFormat = "Unsigned"
                                                    });
                                                }

                                                count++;
                                            }
                                        }
                                    }
                                    break;
                            default:
                                // Scalar: the address is parsed as an integer here, unlike in the
                                // text formats, so a non-numeric address throws into the catch.
                                exportData.Add(new XINJEDataModel()
                                {
                                    LabelName = lindName,
                                    Description = String.Empty,
                                    DeviceName = context.DeviceName,
                                    DeviceType = "JALVADOR MODBUS TCP",
                                    RegisterName = region,
                                    RegisterAddress = int.Parse(value),
                                    Offset = dataType.Equals("Word") ? -1 : offset,
                                    ByteCount = dataType.Equals("Word") ? 2 : 1,
                                    DataType = dataType,
                                    DataFormat = "Unsigned"
                                });
                                break;
                        }
                        break;

                    // Estun2 rows hold the label, raw region, original data type, total element
                    // count, string length, address and bit offset.
                    case HMITypeEnum.Estun2:
                        int arrayLength = 0;
                        switch (dimslist?.Count)
                        {
                            case 1:
                                // arrayLength is the product of all dimensions and is repeated on
                                // every element row, so dims 2,3 give 6.
                                arrayLength = 1;
                                dimslist.ForEach(num => arrayLength *= int.Parse(num));
                                    for (int i = 0; i < int.Parse(dimslist[0]); i++)
                                    {
                                        var label = isBitField ? lindName.Insert(lindName.LastIndexOf('.'), $"[{i}]") : $"{lindName}[{i}]";
                                        // 1D labels stay unquoted, and addresses step by i or by i
                                        // x string length.
                                        if (strLength > 0)
                                            content.AppendLine($"{label},{addrRegion},{dataTypeForArray},{arrayLength},{strLength},{int.Parse(value) + i * strLength},{offset}");
                                        else
                                            content.AppendLine($"{label},{addrRegion},{dataTypeForArray},{arrayLength},{strLength},{int.Parse(value) + i},{offset}");
                                    }

                                    break;
                            case 2:
                                arrayLength = 1;
                                dimslist.ForEach(num => arrayLength *= int.Parse(num));
                                    for (int i = 0; i < int.Parse(dimslist[0]); i++)
                                    {
                                        for (int j = 0; j < int.Parse(dimslist[1]); j++)
                                        {
                                            var label = isBitField ? lindName.Insert(lindName.LastIndexOf('.'), $"[{i},{j}]") : $"{lindName}[{i},{j}]";
                                            // Quoted because of the comma inside [i,j]; the
                                            // address uses count as in the other formats.
                                            if (strLength > 0)
                                                content.AppendLine($"\"{label}\",{addrRegion},{dataTypeForArray},{arrayLength},{strLength},{int.Parse(value) + count * strLength},{offset}");
                                            else
                                                content.AppendLine($"\"{label}\",{addrRegion},{dataTypeForArray},{arrayLength},{strLength},{int.Parse(value) + count},{offset}");

                                            count++;
                                        }
                                    }

                                    break;
                            case 3:
                                arrayLength = 1;
                                dimslist.ForEach(num => arrayLength *= int.Parse(num));
                                    for (int i = 0; i < int.Parse(dimslist[0]); i++)
                                    {
                                        for (int j = 0; j < int.Parse(dimslist[1]); j++)
                                        {
                                            for (int k = 0; k < int.Parse(dimslist[2]); k++)
                                            {
                                                var label = isBitField ? lindName.Insert(lindName.LastIndexOf('.'), $"[{i},{j},{k}]") : $"{lindName}[{i},{j},{k}]";

                                                if (strLength > 0)
                                                    content.AppendLine($"\"{label}\",{addrRegion},{dataTypeForArray},{arrayLength},{strLength},{int.Parse(value) + count * strLength},{offset}");
                                                else
                                                    content.AppendLine($"\"{label}\",{addrRegion},{dataTypeForArray},{arrayLength},{strLength},{int.Parse(value) + count},{offset}");

                                                count++;
                                            }
                                        }
                                    }

                                    break;
                            default:
                                // Scalars report an array length of 0 and copy the address text
                                // verbatim.
                                content.AppendLine($"\"{lindName}\",{addrRegion},{dataTypeForArray},0,{strLength},{value},{offset}");
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                    // A parse or substring failure ends this leaf partway: rows already appended
                    // for earlier elements stay in the output, and the error is shown through the
                    // main window.
                    var mw = MPSingletons.MainWindow;
                    mw.RunTryCatchBlock(() =>
                    {
                        MPMessageBox.Show(MPMessageBox.Outlook.x2, mw.Window, Properties.Localizable.StrException, ex.Message);
                    });
            }
        }
    }
}
