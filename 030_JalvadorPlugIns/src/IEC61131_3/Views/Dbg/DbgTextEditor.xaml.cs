/*
 * Window hosting a single editor, __Editor. Its Tab key appends text instead of moving focus, and
 * Ctrl+B opens an InsertVariablePopup built from a new ContainerPreview that offers only the
 * Boolean system type. The constructor wires all command bindings, key bindings and focus handlers
 * to the editor, and the HelpKeyword property points help at the general IEC topic.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;
using Global = Jalvador.SharedLibrary.Global;
using static Jalvador.SharedLibrary.Known;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views.Dbg
{
    /// <summary>
    /// Interaction logic for DbgTextEditor.xaml
    /// </summary>
    public partial class DbgTextEditor : TWindow, IHelp
    {
        #region IHelp
        public string HelpKeyword
        {
            // Builds the keyword from the IEC prefix followed by the general topic name.
            get { return $"IEC/{IECHelpKeyword.GeneralIECTopic}"; }
        }
        #endregion
      

        #region Methods
        /// <summary>
        /// Wraps a key gesture in a KeyBinding and freezes it, after which the binding can no
        /// longer be modified. The as-check lets a binding that is not Freezable pass through
        /// unfrozen.
        /// </summary>
        internal static KeyBinding CreateFrozenKeyBinding(ICommand command, ModifierKeys modifiers, Key key)
        {
            KeyBinding binding = new KeyBinding(command, key, modifiers);
            Freezable freezable = binding as Freezable;
            if (freezable != null)
                freezable.Freeze();
            return binding;
        }

        #endregion

        #region Variables
        private string _text = string.Empty;
        #endregion

        #region CTOR
        public DbgTextEditor()
        {
            InitializeComponent();

            // The descriptor is used without a null check, so the service must be registered
            // before this window is created.
            TaskDescriptor descriptor = ServiceManager.GetService<TaskDescriptor>();
            __Editor.IsReadOnly = !descriptor.IsCapabilityEnabled(ProjectItemTypeCapabilities.ReadOnly);
            __Editor.IsTabStop = true;
            __Editor.Focusable = true;

            // We need to block the default behaviour for tab navigation, as it instead
            // should navigate within the textarea
            KeyboardNavigation.SetControlTabNavigation(__Editor, KeyboardNavigationMode.None);
            // Handling TabForward here, together with binding the plain Tab key to it on the next
            // line, sends Tab presses to OnTab.
            __Editor.CommandBindings.Add(new CommandBinding(EditingCommands.TabForward, OnTab));
            __Editor.InputBindings.Add(CreateFrozenKeyBinding(EditingCommands.TabForward, ModifierKeys.None, Key.Tab));
            // Bind KD_CTRL + B to the command created by us since the command defined by framework (EditingCommands.ToggleBold) do not has the keybindings defined hence merely creating the command object cannot be used
            __Editor.InputBindings.Add(new KeyBinding(EditingCommands.ToggleBold, new KeyGesture(Key.B, ModifierKeys.Control)));

            // Ctrl+B is routed to OnShow rather than to any bold formatting.
            __Editor.CommandBindings.Add(new CommandBinding(EditingCommands.ToggleBold, OnShow));
            // Suspends the input method editor for this control, so keystrokes reach it without
            // IME composition.
            InputMethod.SetIsInputMethodSuspended(__Editor, true);

            // These focus handlers and the two keyboard-focus handlers below have empty bodies.
            __Editor.GotFocus += new RoutedEventHandler(TextArea_GotFocus);
            __Editor.LostFocus += new RoutedEventHandler(TextArea_LostFocus);
            __Editor.GotKeyboardFocus += new KeyboardFocusChangedEventHandler(__Editor_GotKeyboardFocus);
            __Editor.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(__Editor_LostKeyboardFocus);
            __Editor.IsKeyboardFocusWithinChanged += new DependencyPropertyChangedEventHandler(TextArea_IsKeyboardFocusWithinChanged);
            
            
            
        }
        #endregion

        #region INTERNALS

        void __Editor_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
           
        }

        void __Editor_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
           
        }

        void TextArea_LostFocus(object sender, RoutedEventArgs e)
        {
           
        }

        void TextArea_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
           
        }

        void TextArea_GotFocus(object sender, RoutedEventArgs e)
        { 
        }

        /// <summary>
        /// Appends the literal text to the end of the content on every Tab press. Marking the
        /// command handled stops any further tab handling.
        /// </summary>
        private void OnTab(object sender, ExecutedRoutedEventArgs e)
        {           
            __Editor.Text += "tab,";
            e.Handled = true;
        }

        /// <summary>
        /// Builds a preview container, fetches the Boolean type definition from its completion list
        /// and makes it the only entry of a sorted type dictionary. The popup also gets a single
        /// object group for that container.
        /// </summary>
        private void OnShow(object sender, ExecutedRoutedEventArgs e)
        {
            ContainerPreview cp = new ContainerPreview();
            SortedDictionary<string, TypeDefinition> tt = new SortedDictionary<string, TypeDefinition>() { { Global.SystemDataTypes.Boolean.Name, cp.GetTypeCompletionList().GetTypeDefinition(Global.SystemDataTypes.Boolean.Name) } };
            InsertVariablePopup ppp = new InsertVariablePopup("test", "test", "hello", tt, new IECObjectGroup[] { new IECObjectGroup(cp, 0) }, "BOOL", 255, null, cp);
            // P_VarInserted takes no action, so an inserted variable changes nothing here.
            ppp.VarInserted += P_VarInserted;
            ppp.PlacementTarget = this.Owner;
            // With PlacementMode.Absolute, WPF measures the popup position from the screen's
            // upper-left corner. The offsets of 50 therefore place it 50 units right of and below
            // that corner.
            ppp.Placement = PlacementMode.Absolute;
            ppp.IsOpen = true;
            ppp.HorizontalOffset = 50;
            ppp.VerticalOffset = 50;


        }

        private void P_VarInserted(object sender, InsertVariablePopup.InsertVariableEventArgs e)
        {
            
        }

        #endregion
    }
}
