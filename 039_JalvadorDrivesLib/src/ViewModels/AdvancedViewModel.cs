/*
 * Exposes a Component_Advanced model to a view: the shared high-authority descriptors, the module
 * state, and entry into high-authority mode. Entry first authenticates and then enters using the
 * returned cookie. Failures are reported through MPErrorReport. An authentication error is also
 * kept in EnableHighAuthorityError. Both property setters raise change notifications only when the
 * value actually differs.
 */
using System;
using System.Collections.Generic;
using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.ViewModels
{
    public class AdvancedViewModel : NotifyPropertyChangedBase
    {
        private Component_Advanced _model;
        bool _showEnableHighAuthorityMode;
        string _enableHighAuthorityError = string.Empty;
        public AdvancedViewModel(Component_Advanced model)
        {
            _model = model;
        }

        public IEnumerable<Component_Advanced.HighAuthorityDescriptor> HighAuthorityDescriptors
        {
            get { return Component_Advanced.HighAuthorityDescriptors; }
        }

        public IModuleState State
        {
            // Returns null instead of throwing when the model or its module is null.
            get { return _model?.Module?.State; }
        }

        public bool EnterHighAuthorityMode(string password, string level)
        {
            // Clears the previous error first, so a successful attempt leaves no stale message
            // bound in the view.
            EnableHighAuthorityError = string.Empty;

            string error = string.Empty;
            int cookie = _model.Authenticate(password, level, out error);
            // A zero cookie means authentication failed. Any other value is passed on to
            // EnterHighAuthority.
            if (cookie != 0)
            {
                try
                {
                    _model.EnterHighAuthority(false, cookie);
                    return true;
                }
                catch (Exception ex)
                {
                    // The exception is reported but not rethrown. EnableHighAuthorityError stays
                    // empty on this path, and the method falls through to return false.
                    MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Properties.Localizable.StrEnablingHighAuthorityModeFailed, ex);
                }
            }
            else
            {
                this.EnableHighAuthorityError = error;
                MPErrorReport.ReportError(MPSingletons.MainWindow.Window, Properties.Localizable.StrEnablingHighAuthorityModeFailed, this.EnableHighAuthorityError);
            }

            return false;            
        }

        public bool ShowEnableHighAuthorityMode
        {
            get { return _showEnableHighAuthorityMode; }
            set
            {
                if (value != _showEnableHighAuthorityMode)
                {
                    _showEnableHighAuthorityMode = value;
                    NotifyPropertyChanged("ShowEnableHighAuthorityMode");
                }
            }
        }

        public string EnableHighAuthorityError
        {
            get { return _enableHighAuthorityError; }
            set
            {
                if (_enableHighAuthorityError != value)
                {
                    _enableHighAuthorityError = value;
                    NotifyPropertyChanged("EnableHighAuthorityError");
                }
            }
        }
    }
}
