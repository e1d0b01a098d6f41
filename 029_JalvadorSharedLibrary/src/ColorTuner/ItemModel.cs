using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary.ColorTuner
{
    /// <summary>
    /// Base for an editable resource: the live target value, its name, hot-track state, history of
    /// earlier values and the dictionaries it was found in.
    /// </summary>
    public abstract class ItemModel : NotifyPropertyChangedBase
    {
        public delegate void UpdateVisualsNotifier(ItemModel changed);

        private delegate void NoArgDelegate();

        public class PathChain
        {
            public ItemModel Model { get; set; }
            public List<ResourceDictionary[]> Paths { get; set; } = new List<ResourceDictionary[]>();
        }

        protected UpdateVisualsNotifier _toRefresh;

        private object _target;
        public object Target
        {
            get => this._target;
            set
            {
                if (this._target != value)
                {
                    this._target = value;
                    this.NotifyPropertyChanged("Target");
                }
            }
        }

        private string _name;
        public string Name => this._name;
        
        public ObservableCollection<object> History { get; private set; } = new ObservableCollection<object>();

        private bool _isHotTrack;
        public bool IsHotTrack
        {
            get => this._isHotTrack;
            set
            {
                if(this._isHotTrack!=value)
                {
                    this._isHotTrack = value;
                    this.NotifyPropertyChanged("IsHotTrack");
                }
            }
        }

        public PathChain DictionaryChain { get; private set; } = new PathChain();

        public ItemModel(object target, string name, UpdateVisualsNotifier toRefresh)
        {
            this.Target = target;
            this._name = name;
            this._toRefresh = toRefresh;
            this.DictionaryChain.Model = this;
        }

        public abstract void LoadHistoryItem(object item);
        
        public virtual void PushCurrentToHistory()
        {
            // Only a value not already in history is stored, as a clone at the front, so later
            // edits to Target do not alter it; non-cloneable targets are never stored.
            if (!this.History.Any(x => x.Equals(this.Target)))
            {
                if (this.Target is ICloneable c)
                {
                    this.History.Insert(0, c.Clone());
                }
            }
        }

        /// <summary>
        /// Force redraw of visual object
        /// </summary>
        /// <remarks>
        /// Other properties were set before but had no effect. Change of color was
        /// discovered to have a delayed refresh in some, but not all cases. The typical
        /// trigger was to click something like a combobox and pick an item. Change 
        /// did not appear to occur until the mouse move or got hover to proper other
        /// UI element.
        /// </remarks>
        public static void Refresh(DependencyObject obj)
        {
            // Blocks until the dispatcher reaches idle priority, letting queued layout and render
            // work run first.
            obj.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, 
                new NoArgDelegate(delegate { }));
        }

        public abstract string ApplyChanges(bool addToHistory);

    }
}
