using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.IOSPACE;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Holds the digital lines of the controller grouped into banks for the view. Which banks the
  /// user hides or merges is kept by bank index in HiddenBanks and MergedBanks, so it survives a
  /// rebuild of the lines.
  /// </summary>
  public class DigitalIOContext : IOContext
  {
    private DigitalIOLine[] _lines;
    private DigitalIOBank[] _banks;
    private HashSet<int> _hiddenBanks = new HashSet<int>();
    private HashSet<int> _mergedBanks = new HashSet<int>();

    public DigitalIOContext(IController controller, AsyncActionHelper asyncHelper)
      : base(controller, asyncHelper)
    {
    }

    /// <summary>
    /// The live banks: changes to their visibility are kept by StoreConfig.
    /// </summary>
    public DigitalIOBank[] GetBanksArray() => this._banks;

    public IEnumerable<DigitalIOLine> Lines => this._lines;

    public IEnumerable<DigitalIOBank> Banks => this._banks;

    public HashSet<int> HiddenBanks => this._hiddenBanks;

    public HashSet<int> MergedBanks => this._mergedBanks;

    /// <summary>
    /// Rebuilds lines and banks from the controller: one bank per hardware bank and direction,
    /// input banks first; the stored hidden and merged banks are applied again.
    /// </summary>
    public override void InitLines()
    {
      IEnumerable<IIOLine> lines = this.GetLines();
      DigitalIOLine[] digitalLines = null;
      DigitalIOBank[] banks = null;
      if (lines != null && lines.Any())
      {
        digitalLines = lines.Select(line => new DigitalIOLine(this, line)).ToArray();
        banks = digitalLines
          .GroupBy(line => new { bankName = IOHwToString.ToString(line.IOLine.Bank, true), isInput = IsInput(line) })
          .Select(group => new { isInput = group.Key.isInput, bankLines = group.ToArray() })
          .OrderByDescending(a => a.isInput)
          .Select(a => new DigitalIOBank(this, a.bankLines[0].IOLine.Bank, a.isInput, a.bankLines, IOHwToString.DeviceName(a.bankLines[0].IOLine.Bank, this.Controller)))
          .ToArray();
        foreach (var bank in banks)
        {
          bank.IsVisible = !this._hiddenBanks.Contains(bank.Index);
          bank.IsMerged = this._mergedBanks.Contains(bank.Index);
        }
      }
      this._lines = digitalLines;
      this.NotifyPropertyChanged("Lines");
      this._banks = banks;
      this.NotifyPropertyChanged("Banks");
      this.NotifyPropertyChanged("HasAnyLinesToDisplay");
    }

    protected override IEnumerable<IIOLine> GetLines() => this.Controller?.DigitalIOLines;

    public override bool HasAnyLinesToDisplay => this._banks != null && this._banks.Any(bank => bank.IsVisible);

    /// <summary>
    /// Takes the visibility and merging of the banks (as the configuration dialog left them)
    /// into HiddenBanks and MergedBanks.
    /// </summary>
    public void StoreConfig()
    {
      if (this._banks == null)
        return;
      foreach (var bank in this._banks)
      {
        if (bank.IsVisible)
          this._hiddenBanks.Remove(bank.Index);
        else
          this._hiddenBanks.Add(bank.Index);
        if (bank.IsMerged)
          this._mergedBanks.Add(bank.Index);
        else
          this._mergedBanks.Remove(bank.Index);
      }
      this.NotifyPropertyChanged("HiddenBanks");
      this.NotifyPropertyChanged("MergedBanks");
      this.NotifyPropertyChanged("HasAnyLinesToDisplay");
    }

    /// <summary>
    /// Reads the states of the visible banks, one IN (inputs) or READ_OP (outputs) per bank of up
    /// to 64 lines. Stops once the context is cancelled; a failed read is logged and leaves the
    /// lines' previous states.
    /// </summary>
    public override void SyncUpdate(ICommunicationsContext context, bool fullUpdate)
    {
      IController controller = this.Controller;
      DigitalIOBank[] banks = this._banks;
      if (controller == null || banks == null)
        return;
      foreach (var bank in banks)
      {
        if (context.Cancel)
          break;
        if (!bank.IsVisible || bank.Lines == null || bank.Lines.Length == 0)
          continue;
        for (int start = bank.StartLine; start <= bank.EndLine && !context.Cancel; start += 64)
        {
          int end = Math.Min(bank.EndLine, start + 63);
          ulong bitmap;
          bool ok = bank.IsInput
            ? IN.Execute(controller.CommandQueue, start, end, out bitmap, context)
            : READ_OP.Execute(controller.CommandQueue, start, end, out bitmap, context);
          if (!ok)
          {
            Logger.LogMessage(LogMessageType.Error, string.Format("Failed to read the digital lines {0} to {1}", start, end), LogMessageSystemInfo.None);
            continue;
          }
          foreach (var line in bank.Lines)
          {
            if (line.Index >= start && line.Index <= end)
              line.State = ((bitmap >> (line.Index - start)) & 1UL) != 0;
          }
        }
      }
    }

    private static bool IsInput(DigitalIOLine line) => line.IOLine.Bank.direction == Direction.Input;
  }
}
