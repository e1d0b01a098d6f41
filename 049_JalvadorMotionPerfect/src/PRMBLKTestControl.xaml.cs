/*
 * Hosts a tool window for sending PRMBLK commands by hand. It offers a fixed list of function
 * descriptors and lets the user select one. A button click then runs the selected function on a
 * worker thread through the shared command queue. The outcome is written to that function's
 * Result, which raises change notification for the view. A nested factory registers the tool under
 * the Tools path with a floating default position. A nested tool object ties each control instance
 * to that one factory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Functionalities;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
  public partial class PRMBLKTestControl : UserControl, IToolControl, IHelp, INotifyPropertyChanged
  {
    /// <summary>
    /// Default placement handed to the factory: floating and sized to content in both dimensions.
    /// </summary>
    private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(true, DockHint.Floating, SizeToContent.WidthAndHeight);

    /// <summary>
    /// Static initializers run in textual order, so this must stay below _defaultPosition, or the
    /// factory would receive a null position.
    /// </summary>
    public static PRMBLKTestToolFactory Factory { get; } = new PRMBLKTestToolFactory(_defaultPosition);

    private MyTool _tool;

    public PRMBLKTestControl()
    {
      // The tool wrapper is built before InitializeComponent, so Tool is already set while the
      // XAML loads.
      _tool = new MyTool(this);
      InitializeComponent();
    }

    public ITool Tool
    {
      get { return _tool; }
    }

    public IInputElement DefaultFocusedElement
    {
      // Returns null, so the control names no element to receive initial focus.
      get { return null; }
    }

    public string HelpKeyword
    {
      get { return "MotionPerfect"; }
    }

    /// <summary>
    /// A new list of fresh descriptors is built on every read, so values typed into one list's
    /// entries are not seen in a later read. Several entries share a function number and differ
    /// only in the parameters they require: "Define" and "Define for Programs" both send 0.
    /// </summary>
    public List<FunctionBase> Functions
    {
        get
        {
            return new List<FunctionBase>
            {
                new FunctionWithAllParameters()
                {
                    FunctionName = "Define",
                    FunctionNumber = "0"
                },
                new FunctionWithAllParametersWithProgramAndProcess()
                {
                    FunctionName = "Define for Programs",
                    FunctionNumber = "0"
                },
                new FunctionWithAllParameters()
                {
                    FunctionName ="Append",
                    FunctionNumber = "1"
                },
                 new FunctionWithAllParametersWithProgramAndProcess()
                {
                    FunctionName = "Append for programs",
                    FunctionNumber = "1"
                },
                new FunctionWithBlockNumber()
                {
                    FunctionName = "Get Count",
                    FunctionNumber = "2"
                },
                new FunctionWithBlockNumber()
                {
                    FunctionName = "Get all",
                    FunctionNumber = "3"
                },
                new FunctionWithBlockNumberWithAxisNumber()
                {
                    FunctionName = "Get all for axis",
                    FunctionNumber = "3"
                },
                 new FunctionWithBlockNumber()
                {
                    FunctionName = "Get changed",
                    FunctionNumber = "4"
                },
                 new FunctionWithBlockNumberWithAxisNumber()
                {
                    FunctionName = "Get changed for axis",
                    FunctionNumber = "4"
                },
                 new FunctionBase()
                {
                    FunctionName = "Get maximum data blocks",
                    FunctionNumber = "5",
                    UsePrint = true,
                },
                 new FunctionBase()
                {
                    FunctionName = "Get maximum items per data blocks",
                    FunctionNumber = "6",
                    UsePrint = true
                },
                  new FunctionWithBlockNumber()
                {
                    FunctionName = "List block",
                    FunctionNumber = "7"
                },
                new FunctionWithBlockNumber()
                {
                    FunctionName = "Delete block",
                    FunctionNumber = "8"
                },
                new FunctionBase()
                {
                    FunctionName = "Delete all blocks",
                    FunctionNumber = "9"
                },
                 new FunctionWithBlockNumberAndPrecision()
                {
                    FunctionName = "Set block precision",
                    FunctionNumber = "11"
                },
            };
        }
    }

    private FunctionBase _selectedFunction;
    
    public FunctionBase SelectedFunction
    {
        get { return _selectedFunction; }
        set 
        {
            // Re-assigning the same instance does nothing. A new selection has its old Result
            // cleared before listeners are notified, so output from an earlier run is not shown
            // against it.
            if (_selectedFunction != value)
            {
                _selectedFunction = value;
                _selectedFunction.Result = string.Empty;
                NotifyPropertyChanged("SelectedFunction");
            }
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    private void NotifyPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }


    private void Button_Click(object sender, RoutedEventArgs e)
    {
        // With nothing selected, no command is sent.
        if (SelectedFunction == null)
            return;
        // The command runs on a worker thread with a new communications context; the outcome is
        // written into Result rather than returned to this handler.
        CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc => 
        {
            string result;
            if (!SelectedFunction.ExecutePRMBLKFunction(MPSingletons.CommandQueue, out result, oc))
            {
                // On failure, the message joins the context's error text and any reply text,
                // separated by a dashed line.
                SelectedFunction.Result = "Context error: " + oc.Error.ErrorString + " " + Environment.NewLine + " ------------- " + Environment.NewLine + " Reuslt: " + result;
                   
                   
                }
                else
                {
                // On success, the reply text follows a dashed separator.
                SelectedFunction.Result = "Successful. " + Environment.NewLine + " ------------- " + Environment.NewLine + " Result: " + result;
                    
        }
        },new SimpleCommunicationsContext(),1000);
    }
    #region MyTool
    /// <summary>
    /// Binds each control instance to the shared Factory.
    /// </summary>
    class MyTool : Tool<PRMBLKTestControl>
    {
      internal MyTool(PRMBLKTestControl control) : base(control, PRMBLKTestControl.Factory)
      {
      }
    }
    #endregion
    #region PRMBLKTestToolFactory
    public class PRMBLKTestToolFactory : ToolFactory<PRMBLKTestControl>
    {
      public PRMBLKTestToolFactory(ToolPositionSettings defaultPosition) : base(defaultPosition, KnownFunctionalities.None)
      {
            // Registers the tool's name and display texts under the Tools path once, when the
            // factory is constructed.
            RegisterFunctionality(this.CreateToolName(), "PRMBLK Test Tool", "PRMBLK Test Tool", null, FunctionalityPath.Tools);
      }
    }
    #endregion
  }
}
