/*
 * Wraps one grid column object in an editor host and keeps a readable display name for it. The
 * constructor looks up a base label from the column type name, gives the host unique names, and
 * builds member hosts for the column's type. It then finds the "HeaderText" property host and
 * subscribes to its changes, so every header edit calls UpdateDisplayName again. The finalizer
 * removes that subscription.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using Jalvador.TGDLib;
using Jalvador.HMIComponents.Properties;

namespace Jalvador.HMIComponents.Editor
{
    public partial class ValueHostDataGridColumns : ValidatableBase, IValueHost, IPathNode
    {
        public partial class ColumnHost : ContentHost
        {
            public ColumnHost(HMIEditorControl editor, object content, string originalAssemblyName, string originalTypeName)
                : base(editor, content, string.Empty, originalAssemblyName, originalTypeName)
            {
                // Item2 is matched against the type name and Item1 supplies the label; an unlisted
                // type falls back to the localized unknown-column text.
                var columnTypeInfo = columnTypes.FirstOrDefault(ct => originalTypeName == ct.Item2);
                _displayNameBase = (null != columnTypeInfo) ? columnTypeInfo.Item1 : Localizable.StrUnknownColumn;

                // One GUID feeds both ContentName and Name, so two columns never share either
                // name.
                string contentId = Guid.NewGuid().ToString();
                ContentName = "Column_" + contentId;
                Name = "column_host_" + contentId;

                var privateFilter = editor.TGTFilter;
                privateFilter.AddComponent(content.GetType());
                InitMemberHosts(privateFilter);

                editor.ApplyTGTDefaults(this);

                // This lookup comes after the defaults are applied and the member hosts are built.
                // If no "HeaderText" host exists, the display name stays at the base label.
                _phHeaderText = PropertyHosts.FirstOrDefault(ph => ph.Descriptor.Name == "HeaderText");
                if (null != _phHeaderText)
                {
                    _phHeaderText.Descriptor.AddValueChanged(content, OnHeaderTextChanged);
                }

                // This must run after _phHeaderText is set, or the first name would ignore the
                // header.
                UpdateDisplayName();
            }

            ~ColumnHost()
            {
                if (null != _phHeaderText)
                {
                    _phHeaderText.Descriptor.RemoveValueChanged(Content, OnHeaderTextChanged);
                    _phHeaderText = null;
                }
            }

            void OnHeaderTextChanged(object sender, EventArgs args)
            {
                UpdateDisplayName();
            }

            public string DisplayName
            {
                get
                {
                    return _displayName;
                }
                set
                {
                    // PropertyChanged is raised only on a real change.
                    if (_displayName != value)
                    {
                        _displayName = value;
                        NotifyPropertyChanged("DisplayName");
                    }
                }
            }

            public void UpdateDisplayName()
            {
                string headerText = null;
                if (null != _phHeaderText)
                {
                    headerText = _phHeaderText.Descriptor.GetValue(Content) as string;
                }

                // With header "Price" and base "B", the result is "Price (B)". A null or empty
                // header gives just "B".
                DisplayName = (string.IsNullOrEmpty(headerText)) ? _displayNameBase : $"{headerText} ({_displayNameBase})";
            }
        }
    }
}
