/*
 * Builds the data behind a switch graphic from a UISetupGraphic configuration and the item manager
 * of the parameter it shows. The curve variant takes its start and end positions from the
 * parameter's range, stretched to include the configured switch value, and raises change
 * notifications for them. The plain variant keeps both positions as bare properties with no
 * notification.
 */
using Jalvador.BaseLib;
using System;
using Jalvador.SharedLibrary.UIBuilder.View.UIBuilders;
using Jalvador.SharedLibrary.UIBuilder.Expressions;

namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
    public class CurveSwitchGraphicData<T> : SwitchGraphicDataBase<T>, ICurveSwitchGraphicDataContext
        where T : class
    {
        public CurveSwitchGraphicData(UISetupGraphic configuration, T parameter, IUIBuilderItemManager<T> itemManager) : base(configuration, parameter, itemManager)
        {
            _ = configuration ?? throw new ArgumentNullException(nameof(configuration));
            // Positions stay 0 when there is no parameter or when the item manager reports no
            // minimum or maximum. Example: minimum 10, maximum 100 and SwitchValue 150 give start
            // 10 and end 150, while SwitchValue 5 would give start 5 and end 100.
            if (parameter != null)
            {
                if (itemManager.GetMinValue(parameter, out int min))
                    SwitchStartPosition = Math.Min(min, configuration.SwitchValue);
                if (itemManager.GetMaxValue(parameter, out int max))
                    SwitchEndPosition = Math.Max(max, configuration.SwitchValue);
            }
        }

        private int _switchStartPosition;
        public int SwitchStartPosition
        {
            get { return _switchStartPosition; }
            set
            {
                // Notifies only on a real change, so setting the same value again raises no event.
                if (_switchStartPosition != value)
                {
                    _switchStartPosition = value;
                    NotifyPropertyChanged(nameof(SwitchStartPosition));
                }
            }
        }

        private int _switchEndPosition;
        public int SwitchEndPosition
        {
            get { return _switchEndPosition; }
            set
            {
                if (_switchEndPosition != value)
                {
                    _switchEndPosition = value;
                    NotifyPropertyChanged(nameof(SwitchEndPosition));
                }
            }
        }
    }

    public class SwitchGraphicData<T> : SwitchGraphicDataBase<T>, ICurveSwitchGraphicDataContext where T : class
    {
        public int SwitchStartPosition { get; set; }

        public int SwitchEndPosition { get; set; }

        public SwitchGraphicData(UISetupGraphic configuration, T parameter, IUIBuilderItemManager<T> itemManager) : base(configuration, parameter, itemManager)
        {
        }
    }
}
