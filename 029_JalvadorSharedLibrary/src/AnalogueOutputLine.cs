/*
 * Adds an editable target value to an analogue output line. EditValue follows the device reading
 * until the line is marked as edited, and it can be set directly or through a 0..1 gradient.
 * SetFromEditValue pushes it to the device as a queued action on the context's AsyncHelper. That
 * action sends the AOUT value, reads it back and stores the read-back as RawValue, so the
 * displayed reading shows what the device reports rather than what was requested.
 */
using System;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.SystemVariable;

namespace Jalvador.SharedLibrary
{

    public class AnalogueOutputLine : AnalogueIOLine
    {
        private bool _isEdited;
        private int _editValue;

        public bool IsEdited
        {
            get { return _isEdited; }
            set
            {
                if (_isEdited != value)
                {
                    _isEdited = value;
                    NotifyPropertyChanged("IsEdited");
                }
            }
        }

        public override int RawValue
        {
            get { return base.RawValue; }
            set
            {
                if (base.RawValue != value)
                {
                    base.RawValue = value;
                    // While the line is being edited, incoming readings leave EditValue alone so
                    // the pending edit is not overwritten.
                    if (!IsEdited) EditValue = value;
                }
            }
        }

        public int EditValue
        {
            get { return _editValue; }
            set
            {
                if(_editValue != value)
                {
                    _editValue = value;
                    NotifyPropertyChanged("EditValue");
                    NotifyPropertyChanged("GradientEditValue");
                }
            }
        }
        public double GradientEditValue
        {
            get { return Math.Min(1, Math.Max(0, IsBipolar ? (double)(_editValue + _halfMaxValue) / (double)_maxValue : _editValue / (double)_maxValue)); }
            set
            {
                if (value != GradientEditValue)
                {
                    // Inverse of the getter; the int cast truncates toward zero. With 12 bits, 0.5
                    // on a unipolar line gives 2047 (from 2047.5). On a bipolar line, 0.5 * 4095 -
                    // 2048 = -0.5, which becomes 0.
                    EditValue = (int)(IsBipolar ? value * _maxValue - _halfMaxValue : value * _maxValue);
                }
            }
        }

        public AnalogueOutputLine(AnalogIOContext context, IIOLine ioLine)
            : base(context, ioLine)
        {

        }

        public void SetFromEditValue()
        {
                int newValue = EditValue;
                // Nothing is queued when the edit already matches the current reading.
                if (newValue != RawValue)
                {
                    IOContext.AsyncHelper.AddAction(new AsyncActionHelper.CancelableAction<int>((oc, newValue_) =>
                    {
                        var info = new InfoWithParam_t("AOUT", Index){value = newValue_.ToString()}; 
                        // A failed set is only logged; the read-back still runs, so RawValue
                        // reflects the value the device actually holds.
                        if (!info.ExecuteSet(MPSingletons.CommandQueue, oc)) 
                            Logger.LogMessage(LogMessageType.Error, string.Format(SharedLibrary.Properties.Localizable.StrFailedToSetAnalogueOutput_0_1_, Index, newValue_), LogMessageSystemInfo.None);
                        if (info.ExecuteGet(MPSingletons.CommandQueue, null,0, oc))
                        {
                            int rawValue;
                            // RawValue is updated only when the get succeeds and returns an
                            // integer. Otherwise the get-failure message is logged and the
                            // previous reading stays.
                            if (int.TryParse(info.value, out rawValue))
                            {
                                RawValue = rawValue; return;
                            }
                        }
                        Logger.LogMessage(LogMessageType.Error, string.Format(SharedLibrary.Properties.Localizable.StrFailedToGetAnalogueOutput_0_, Index), LogMessageSystemInfo.None);
                    }), newValue);
                }
        }
    }



}
