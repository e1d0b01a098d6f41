/*
 * View model for analogue I/O that wraps the controller's analogue lines, groups them into banks,
 * tracks hidden lines and polls their values. InitLines rebuilds lines and banks from GetLines and
 * subscribes to each line's property changes, so IsVisible changes keep the per-direction hidden
 * index sets current. UpdateHiddenLines works the other way, applying those sets to each line's
 * IsVisible. SyncUpdate reads each line's current value from the controller, only for visible
 * lines unless ShowAllLines is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.IOSPACE;
using Jalvador.SharedLibrary.Properties;
using Jalvador.Themes;

namespace Jalvador.SharedLibrary
{
  public class AnalogIOContext : IOContext
  {
    private AnalogueIOLine[] _lines;
    private AnalogueIOBankInfo[] _banks;
    private bool _showAllLines;
    private bool _displayVertically;
    /// <summary>
    /// The description column width defaults to 80 device-independent pixels.
    /// </summary>
    private GridLength _descriptionWidth = new GridLength(80.0);
    /// <summary>
    /// Hidden line indices are kept separately per direction, so input 2 and output 2 are
    /// independent entries.
    /// </summary>
    private HashSet<int> _hiddenInputs = new HashSet<int>();
    private HashSet<int> _hiddenOutputs = new HashSet<int>();

    public AnalogIOContext(
      IController controller,
      AsyncActionHelper asyncHelper)
      : base(controller, asyncHelper)
    {
    }

    /// <summary>
    /// Returns the live array itself, which is null until InitLines finds lines.
    /// </summary>
    public AnalogueIOBankInfo[] GetBanksArray() => this._banks;

    /// <summary>
    /// Builds a new array that holds Clone() of each bank, in the same order.
    /// </summary>
    public AnalogueIOBankInfo[] CloneBanksArray()
    {
      AnalogueIOBankInfo[] banksArray = this.GetBanksArray();
      AnalogueIOBankInfo[] analogueIoBankInfoArray = new AnalogueIOBankInfo[banksArray.Length];
      int index = 0;
      foreach (AnalogueIOBankInfo analogueIoBankInfo in banksArray)
        analogueIoBankInfoArray[index++] = analogueIoBankInfo.Clone();
      return analogueIoBankInfoArray;
    }

    public GridLength DescriptionWidth
    {
      get => this._descriptionWidth;
      set
      {
        if (this._descriptionWidth == value)
          return;
        this._descriptionWidth = value;
        this.NotifyPropertyChanged(nameof (DescriptionWidth));
      }
    }

    public IEnumerable<AnalogueIOLine> Lines => (IEnumerable<AnalogueIOLine>) this._lines;

    public IEnumerable<AnalogueIOBankInfo> Banks => (IEnumerable<AnalogueIOBankInfo>) this._banks;

    private void OnAnalogueLinePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (!(sender is AnalogueIOLine analogueIoLine))
        return;
      // The set is chosen by the line's bank direction; only IsVisible changes edit it, adding the
      // index when the line is hidden and removing it when shown.
      HashSet<int> hash = AnalogIOContext.IsInput(analogueIoLine) ? this._hiddenInputs : this._hiddenOutputs;
      if (!(e.PropertyName == "IsVisible"))
        return;
      if (analogueIoLine.IsVisible)
        hash.Remove(analogueIoLine.Index);
      else
        hash.Add(analogueIoLine.Index);
    }

    public override void InitLines()
    {
      IEnumerable<IIOLine> lines = this.GetLines();
      AnalogueIOLine[] analogueIoLineArray = (AnalogueIOLine[]) null;
      AnalogueIOBankInfo[] analogueIoBankInfoArray = (AnalogueIOBankInfo[]) null;
      // The hidden sets are emptied before rebuilding, so UpdateHiddenLines at the end sets every
      // new line's IsVisible to true.
      this._hiddenInputs.Clear();
      this._hiddenOutputs.Clear();
      // With no lines both arrays stay null, which makes Lines and Banks null and
      // HasAnyLinesToDisplay false.
      if (lines != null && lines.Count<IIOLine>() > 0)
      {
        // Lines from input banks become plain AnalogueIOLine objects; any other direction gets an
        // AnalogueOutputLine, the type the view's edit handlers check for.
        analogueIoLineArray = lines.Select(line => new
        {
          line = line,
          isInput = (line.Bank.direction == Direction.Input)
        }).Select(a => a.isInput ? new AnalogueIOLine(this, a.line) : (AnalogueIOLine) new AnalogueOutputLine(this, a.line)).ToArray<AnalogueIOLine>();
        // Groups lines by bank name text and direction, keeping controller order within each
        // group; OrderByDescending on the bool puts input banks first. Each bank takes its
        // hardware bank and device name from its first line.
        analogueIoBankInfoArray = analogueIoLineArray.Select(line => new
        {
          line = line,
          bank = line.IOLine.Bank
        }).GroupBy(a => new
        {
          bankName = IOHwToString.ToString(a.bank, true),
          isInput = AnalogIOContext.IsInput(a.line)
        }, a => a.line).Select(albanks => new
        {
          albanks = albanks,
          bankInfo = albanks.Key
        }).Select(a => new
        {
          a = a,
          bankLines = a.albanks.ToArray<AnalogueIOLine>()
        }).OrderByDescending(a => a.a.bankInfo.isInput).Select(a => new AnalogueIOBankInfo(this, a.bankLines[0].IOLine.Bank, a.a.bankInfo.isInput, a.bankLines, IOHwToString.DeviceName(a.bankLines[0].IOLine.Bank, this.Controller))).ToArray<AnalogueIOBankInfo>();
        // Subscribing keeps the hidden sets in step with later visibility changes.
        foreach (AnalogueIOLine analogueIoLine in analogueIoLineArray)
          analogueIoLine.PropertyChanged += new PropertyChangedEventHandler(this.OnAnalogueLinePropertyChanged);
      }
      this._lines = analogueIoLineArray;
      this.NotifyPropertyChanged("Lines");
      this._banks = analogueIoBankInfoArray;
      this.NotifyPropertyChanged("Banks");
      this.UpdateHiddenLines();
    }

    protected override IEnumerable<IIOLine> GetLines() => this.Controller?.AnalogueIOLines;

    public override bool HasAnyLinesToDisplay
    {
      // True when lines exist and either all are shown or at least one is visible; for example,
      // every line hidden with ShowAllLines off gives false.
      get => this._lines != null && this._lines.Length != 0 && (this._showAllLines || ((IEnumerable<AnalogueIOLine>) this._lines).Any<AnalogueIOLine>((Func<AnalogueIOLine, bool>) (i => i.IsVisible)));
    }

    public override void SyncUpdate(ICommunicationsContext context, bool fullUpdate)
    {
      IController controller = this.Controller;
      // One request object is reused for all lines; its name and parameter are reset for each
      // line.
      SystemVariable.InfoWithParam_t infoWithParam = new SystemVariable.InfoWithParam_t("AIN", 0);
      // Reads _lines once, so the loop works on one array even if InitLines replaces the field
      // meanwhile.
      AnalogueIOLine[] lines = this._lines;
      if (lines == null)
        return;
      bool onlyVisible = !this.ShowAllLines;
      // Stops between lines once the context requests cancellation.
      for (int ix = 0; ix < lines.Length && !context.Cancel; ++ix)
      {
        AnalogueIOLine line = lines[ix];
        if (!onlyVisible || line.IsVisible)
        {
          bool isInput = AnalogIOContext.IsInput(line);
          string error = isInput ? Localizable.ErrGetAnalogueInputX : Localizable.StrFailedToGetAnalogueOutput_0_;
          int index = line.Index;
          infoWithParam.name = isInput ? "AIN" : "AOUT";
          infoWithParam.UpdateParameters((object) index);
          int result;
          // A failed read or a non-integer reply logs an error with the line index and leaves
          // RawValue unchanged.
          if (!SystemVariable.ExecuteGet(controller.CommandQueue, (SystemVariable.Info_t) infoWithParam, (SystemVariable.Modifier_t) null, 0, context) || !int.TryParse(infoWithParam.value, out result))
            Logger.LogMessage(LogMessageType.Error, string.Format(error, (object) index), LogMessageSystemInfo.None);
          else
            line.RawValue = result;
        }
      }
    }

    public bool ShowAllLines
    {
      get => this._showAllLines;
      set
      {
        if (this._showAllLines == value)
          return;
        this._showAllLines = value;
        this.NotifyPropertyChanged(nameof (ShowAllLines));
        // HasAnyLinesToDisplay depends on ShowAllLines, so its bindings are notified too.
        this.NotifyPropertyChanged("HasAnyLinesToDisplay");
      }
    }

    public bool DisplayVertically
    {
      get => this._displayVertically;
      set
      {
        if (this._displayVertically == value)
          return;
        this._displayVertically = value;
        this.NotifyPropertyChanged(nameof (DisplayVertically));
      }
    }

    /// <summary>
    /// Exposes the live sets; changes made through them reach the lines only when UpdateHiddenLines
    /// runs.
    /// </summary>
    public HashSet<int> HiddenInputs => this._hiddenInputs;

    public HashSet<int> HiddenOutputs => this._hiddenOutputs;

    public void UpdateHiddenLines()
    {
      if (this._lines != null)
      {
        foreach (AnalogueIOLine line in this._lines)
        {
          HashSet<int> hash = AnalogIOContext.IsInput(line) ? this._hiddenInputs : this._hiddenOutputs;
          line.IsVisible = !hash.Contains(line.Index);
        }
      }
      // Raised even when there are no lines, so bindings always re-read the display flag.
      this.NotifyPropertyChanged("HasAnyLinesToDisplay");
    }

    private static bool IsInput(AnalogueIOLine line) => line.IOLine.Bank.direction == Direction.Input;
  }
}
