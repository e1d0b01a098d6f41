using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Represents view of the module item on the project tree.
    /// </summary>
    public interface IControllerModuleControl : IModuleControl
    {
        /// <summary>
        /// Gets the module this control represents.
        /// </summary>
        ControllerModule Module { get; }

        /// <summary>
        /// Enumerates intelligent axes available on module instance.
        /// </summary>
        IEnumerable<IIntelligentAxis> Axes { get; }

        /// <summary>
        /// Creates a view model for the control.
        /// </summary>
        /// <returns>View model</returns>
        IntelligentDeviceModuleViewModel CreateViewModel();

        /// <summary>
        /// Gets a list of context menu items associated with the module control.
        /// </summary>
        UIElement[] ContextMenuItems { get; }

        /// <summary>
        /// True when this module may change the STARTUP configuration; context menus use it to
        /// decide whether to offer restart mode changes.
        /// </summary>
        bool CanModifySTARTUP { get; }

        /// <summary>
        /// Gets an action name to display for restart mode modification context menu item.
        /// </summary>
        /// <remarks>
        /// Example of such action name can be 'Restart in.../Resume in.../Cam in...'.
        /// </remarks>
        string RestartActionDisplayName { get; }

        /// <summary>
        /// Gets source for the text displayed in MSGBOX when restart mode is in MC_RESTART 
        /// </summary>
        // First part of the meassage. ('RESTARTED IN Drive 1' (MC_RESTART)/
        // 'RESTORED IN Drive 1' (MC_RESUME)/
        // 'COPY-CAM IN Drive 1' (MC_CAM))
        string RestartInActionText { get; }

        /// <summary>
        /// Initializes the module from an external location. Calling <see cref="Dispose"/> to restore with the module configured settings.
        /// </summary>
        /// <param name="newDefaultState">Optional. New default state</param>
        /// <param name="setNewState">
        /// If true then the new state is activated until Dispose is called. It change the controller state if needed.
        /// If false then the new state is enabled only if the module is already enabled.
        /// </param>
        /// <param name="displayText">The text that will be dispalayed on the project tree.</param>
        /// <remarks>The step 1, 4 and 8 of the <see cref="IModuleControl.Configure"/> process must not be required because they will be performed by calling <see cref="Dispose"/></remarks>
        /// <returns>A disposable object that should be wrappend in a using block</returns>
        IDisposable BeginExternalInitialize(bool? newDefaultState, bool setNewState, string displayText);
    }
}
