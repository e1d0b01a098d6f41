using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Derives all base viewmodels from <see cref="NotifyPropertyChangedBase"/>, implements <see cref="IDataErrorInfo"/> and <see cref="IDataValidation"/>.
    /// Implements a tree structure by having a <see cref="Parent"/> property and a <see cref="Children"/> collection.
    /// </summary>
    public abstract class BaseVM : NotifyPropertyChangedBase, IDataErrorInfo, IDataValidation, IDisposable
    {
        /// <summary>
        /// Mapping between property name and a <see cref="ValueFieldBase"/> instance, 
        /// often a <see cref="ValueField_L"/> instance.
        /// </summary>
        protected Dictionary<string, ValueFieldBase> _nameMap = new Dictionary<string, ValueFieldBase>();
        /// <summary>
        /// Collection of child viewmodels.
        /// </summary>
        protected ObservableCollection<object> _children = new ObservableCollection<object>();
        private string _errorString;
        private bool _hasError;
        /// <summary>
        /// Guards UpdateHasError against re-entry while it sets HasError, which can call back up
        /// through the parent.
        /// </summary>
        private bool _inUpdateHasError = false;

        /// <summary>
        /// Gets the parent of this viewmodel.
        /// </summary>
        public BaseVM Parent { get; private set; }

        /// <summary>
        /// Gets the root of configuration tree(which is a viewmodel as well).
        /// </summary>
        public ROBOT_DEFINITIONS_ContentModel Root { get { return this.GetInstance<ROBOT_DEFINITIONS_ContentModel>(); } }

        /// <summary>
        /// Gets the collection of children of this viewmodel.
        /// </summary>
        public ObservableCollection<object> Children { get { return _children; } }

        /// <summary>
        /// Returns the error for <paramref name="columnName"/>.
        /// If <paramref name="columnName"/> is null or empty it gets the error for the first unvalid property.
        /// </summary>
        /// <param name="columnName">The column name.</param>
        /// <returns></returns>
        internal virtual string getError(string columnName)
        {
            // An empty name means the whole model. The first failing field in dictionary
            // enumeration order wins.
            if (String.IsNullOrEmpty(columnName))
            {
                foreach (ValueFieldBase value in _nameMap.Values)
                {
                    string error = value.Error;
                    if (!String.IsNullOrEmpty(error)) return error;
                }
            }
            else
            {
                ValueFieldBase value;
                // Names not in _nameMap always report no error.
                if (_nameMap.TryGetValue(columnName, out value)) return value.Error;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the error message for the property with the given name.
        /// Needed by <see cref="IDataErrorInfo"/>.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>
        /// The error message for the property. The default is an empty string ("").
        /// </returns>
        public virtual string this[string columnName]
        {
            get
            {
                string error = getError(columnName);
                if (!String.IsNullOrEmpty(error))
                {
                    // A field error replaces Error only when Error is empty. When this field is
                    // valid, Error is recomputed for the whole model, so another field's error can
                    // stay shown.
                    if (String.IsNullOrEmpty(Error)) Error = error;
                }
                else Error = getError(null);

                return error;
            }
        }

        /// <summary>
        /// Gets the error message for the <see cref="ROBOT_DEFINITIONS_ContentModel"/> as a whole.
        /// </summary>
        /// <returns>
        /// The error message for the model.
        /// </returns>
        public virtual string Error
        {
            get { return _errorString; }
            set
            {
                if (value != _errorString)
                {
                    _errorString = value;
                    NotifyPropertyChanged("Error");
                }
                // Set on every call, even when the text is unchanged, so HasError always follows
                // Error and the children's state.
                UpdateHasError();
            }
        }

        /// <summary>
        /// Gets or sets whether this or any child viewmodel has errors.
        /// </summary>
        public virtual bool HasError
        {
            get { return _hasError; }
            set
            {
                if (value != _hasError)
                {
                    _hasError = value;
                    NotifyPropertyChanged("HasError");
                    if (Parent != null)
                    {
                        // An error marks every ancestor at once. Clearing only asks the parent to
                        // recheck, since a sibling may still have an error.
                        if (_hasError)
                            Parent.HasError = true;
                        else
                            Parent.UpdateHasError();
                    }
                }
            }
        }

        /// <summary>
        /// Updates the HasError property by asking all children vm for their state, also.
        /// </summary>
        protected virtual void UpdateHasError()
        {
            if (_inUpdateHasError) return;
            try
            {
                _inUpdateHasError = true;
                // The model has an error if its own Error is set or any BaseVM child has one.
                bool hasError = !String.IsNullOrEmpty(Error);
                foreach (var child in Children.OfType<BaseVM>())
                    hasError |= child.HasError;
                HasError = hasError;
            }
            finally
            {
                _inUpdateHasError = false;
            }
        }

        /// <summary>
        /// Checks the validity of the model and every child viewmodel recursively.
        /// </summary>
        /// <returns>True if there was no validation error.</returns>
        public virtual bool CheckValidity()
        {
            // this[null] validates every field and also updates Error.
            bool hasError = !string.IsNullOrEmpty(this[null]);
            foreach (var child in Children.OfType<BaseVM>())
            {
                // Children are all checked, with no early exit, so every subtree updates its
                // HasError.
                if (!child.CheckValidity()) hasError = true;
            }
            HasError = hasError;
            return !hasError;
        }

        /// <summary>
        /// Gets or sets whether the model has been modified.
        /// </summary>
        public virtual bool IsModified
        {
            get
            {
                // Without a parent the base class always returns false and drops writes.
                // Modification state exists only where a subclass keeps it.
                if (Parent == null) return false;
                return Parent.IsModified;
            }
            set
            {
                if (Parent != null)
                    Parent.IsModified = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseVM"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public BaseVM(BaseVM parent)
            : base()
        {
            this.Parent = parent;
        }

        /// <summary>
        /// Propagates the validation.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="fieldName">Name of the field.</param>
        protected virtual void PropagateValidation(BaseVM sender, string fieldName)
        {
            if (Parent != null) Parent.PropagateValidation(sender, fieldName);
        }

        /// <summary>
        /// Disposes the event handler etc.
        /// </summary>
        public virtual void Dispose()
        {
            // Children are disposed, then the tree is cut, so this model no longer reaches its
            // parent.
            foreach (var disposable in Children.OfType<IDisposable>())
                disposable.Dispose();
            Children.Clear();
            Parent = null;
        }

        /// <summary>
        /// Gets an instance of an object anywhere in the tree structure linked by the children and parent collections.
        /// </summary>
        /// <typeparam name="T">Any class which is also a <see cref="BaseVM"/> instance.</typeparam>
        /// <returns>The first instance of the expected type which can be found in the structure</returns>
        public T GetInstance<T>() where T : class
        {
            BaseVM obj = this;
            T view = default(T);
            // The search starts at this model itself, then walks up the parents. It returns null
            // if no ancestor has type T.
            while (obj != null && (view = obj as T) == null)
                obj = obj.Parent;
            return view;
        }

        /// <summary>
        /// Gets a child instance of an object anywhere in the tree structure linked by the children collection.
        /// </summary>
        /// <typeparam name="T">Any class which is also a BaseVM instance.</typeparam>
        /// <returns>The first instance of the expected type which can be found in the structure</returns>
        public T GetChildInstance<T>() where T : class
        {
            // Direct children are checked first, then each subtree in turn, so a nearer match
            // beats a deeper one in an earlier branch.
            foreach (var child in Children.OfType<BaseVM>())
            {
                var instance = child as T;
                if (instance != null) return instance;
            }

            foreach (var child in Children.OfType<BaseVM>())
            {
                var instance = child.GetChildInstance<T>();
                if (instance != null) return instance;
            }
            return default(T);
        }
    }
}
