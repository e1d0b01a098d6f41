/*
 * Provides text-mode editors for global data. The abstract base holds an IViewManipulator,
 * forwards clipboard, undo and save queries to it, and asks before saving modified text. The
 * data-type and variable adapters read the manager's XML, take its "types" or "variables" child,
 * transform that into source text with a generator, and open the text in a view and editor created
 * by the factory. They store a CRC of the text with its whitespace removed. When the editor
 * reports a save, the text is parsed back into the manager only if that CRC has changed. The tags
 * adapter throws NotSupportedException from every overridden member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.BaseLib;
using System.Xml;
using System.ComponentModel;
using Jalvador.MotionPerfect.LocalResources;
using Pelrorix.Windows.Controls;
using System.Windows;
using System.IO;

namespace Jalvador.MotionPerfect.Tools.GlobalData
{
   /// <summary>
   /// This class is used to edit Global Data items in the text editor mode.
   /// </summary>
   internal abstract class BaseGlobalItemEditorAdapterForText : NotifyPropertyChangedBase, IGlobalItemEditorAdaptor, IQuickFindTarget
   {
      /// <summary>
      /// Editor instance
      /// </summary>
      protected IViewManipulator _editor;

      /// <summary>
      /// Owner of editor
      /// </summary>
      private System.Windows.Controls.ContentControl _owner;

      /// <summary>
      /// Subclasses provide loading, saving, import, export and cleanup, because these depend on
      /// which kind of global data the text represents.
      /// </summary>
      abstract public void SaveContents();
      abstract public void Add(object sender);
      abstract public void ImportGlobalItems(object sender);
      abstract public void ExportGlobalItems(object sender);
      abstract public void Dispose();

      /// <summary>
      /// Class constructor
      /// </summary>
      /// <param name="owner"></param>
      public BaseGlobalItemEditorAdapterForText(System.Windows.Controls.ContentControl owner)
      {
         // The owner is used only to find the parent window for the save prompt. Subclasses keep
         // their own reference for placing views.
         _owner = owner;
      }

      /// <summary>
      /// Saving contents callback
      /// </summary>
      /// <param name="sender">Sender</param>
      /// <param name="e">Event arguments</param>
      protected void OnEditorSavingContents(object sender, CancelEventArgs e)
      {
         // The handler allows the save by default. It asks the user only when the editor holds
         // unsaved changes.
         if (e != null)
         {
            e.Cancel = false;

            if (_editor.IsModified)
            {
               // An OK/Cancel question is shown with OK as the default, parented to the window
               // that contains the owner.
               TaskDialogResult res = MPMessageBox.Show(MPMessageBox.Outlook.Question, System.Windows.Window.GetWindow(_owner), StringTable.StrSaveChanges, StringTable.StrSaveChangesToGlobalDataTypes_, TaskDialogButton.OKCancel, TaskDialogResult.OK, true);

               // OK lets the save go ahead and Cancel stops it. Any other result leaves Cancel
               // false, so the save proceeds.
               if (res == TaskDialogResult.OK) 
               {
                  e.Cancel = false;
               }
               else if (res == TaskDialogResult.Cancel)
               {
                  e.Cancel = true;
               }
            }
         }
      }

      //
      // IGlobalItemEditor interface
      //

      /// <summary>
      /// Toggles editor state to Grid/Tree mode
      /// </summary>
      /// <returns></returns>
      public bool ToggleMode()
      {
         // With no editor, or no changes, nothing needs saving and the switch is allowed at once.
         if (_editor != null && _editor.IsModified)
         {
            // The args go through the editor's save, where the subscribed OnEditorSavingContents
            // prompt can set Cancel. A cancelled prompt therefore makes this return false and
            // keeps the text view open.
            CancelEventArgs e = new CancelEventArgs { Cancel = false };
            _editor.SaveContents(e);
            return !(e.Cancel);
         }
         
         return true;
      }

      public bool CanCut { get { return _editor != null && _editor.CanCut; } }
      public void Cut() { _editor.Cut(); }

      public bool CanCopy { get { return _editor != null && _editor.CanCopy; } }
      public void Copy() { _editor.Copy(); }

      public bool CanPaste { get { return _editor != null && _editor.CanPaste; } }
      public void Paste() { _editor.Paste(); }

      public bool CanUndo { get { return _editor != null && _editor.CanUndo; } }
      public void Undo() { _editor.Undo(); }

      public bool CanRedo { get { return _editor != null && _editor.CanRedo; } }
      public void Redo() { _editor.Redo(); }

      public bool IsModified { get { return _editor != null && _editor.IsModified; } }
      /// <summary>
      /// Saving is offered exactly when the text has been modified.
      /// </summary>
      public bool CanSave { get { return _editor != null && _editor.IsModified; } }

      /// <summary>
      /// Adding single items is never offered in text mode.
      /// </summary>
      public bool CanAdd { get { return false; } }

      /// <summary>
      /// Delete is carried out through the editor's Cut, so it is enabled exactly when Cut is.
      /// </summary>
      public bool CanDelete { get { return _editor != null && _editor.CanCut; } }
      public void Delete(object sender) { _editor.Cut(); }

      public bool CanImportGlobalItems { get { return _editor != null; } }

      public void QuickFind(IFindReplaceTextParams p)
      {
         // The direct cast requires the editor to implement IQuickFindTarget.
         if (_editor != null)
         {
            ((IQuickFindTarget)_editor).QuickFind(p);
         }
      }

      //
      // INavigator interface
      //

      public bool IsTarget(object container, IGlobalItem target)
      {
         // Text mode does not support navigation, so all three navigation members report false.
         return false;
      }

      public bool NavigateTo(IGlobalItem target)
      {
         return false;
      }

      public bool NavigateTo(IGlobalItem target, Object parameter)
      {
         return false;
      }
   }

   /// <summary>
   /// This class is used to edit Global Data Type items in the text editor mode.
   /// </summary>
   internal class DataTypeEditorAdapterForText : BaseGlobalItemEditorAdapterForText
   {
      /// <summary>
      /// Code generator factory instance
      /// </summary>
      private IProgramGeneratorFactory _codeFactory;

      /// <summary>
      /// Displayed view
      /// </summary>
      private FrameworkElement _view;

      /// <summary>
      /// Code generator instance
      /// </summary>
      private IXmlTransform _transform;

      /// <summary>
      /// Owner of created view
      /// </summary>
      private System.Windows.Controls.ContentControl _owner;

      /// <summary>
      /// Under laying project
      /// </summary>
      private GlobalDataManager _manager;

      /// <summary>
      /// Main window instance
      /// </summary>
      private IMainWindow _mainWindow;

      /// <summary>
      /// Last updated CRC from XML presenter bevore host switch into another view
      /// </summary>
      private ushort _codeCrc;

      /// <summary>
      /// Class constructor
      /// </summary>
      /// <param name="manager">Under laying project</param>
      /// <param name="codeFactory">Transformation factory</param>
      /// <param name="owner">Owner of created view</param>
      /// <param name="mainWindow">Main window instance</param>
      public DataTypeEditorAdapterForText(GlobalDataManager manager, IProgramGeneratorFactory codeFactory, System.Windows.Controls.ContentControl owner, IMainWindow mainWindow) :
         base(owner)
      {
         // LoadContents runs last because it needs the manager, factory, owner and main window
         // already assigned.
         _mainWindow = mainWindow;
         _codeFactory = codeFactory;
         _manager = manager;
         _owner = owner;
         LoadContents();
      }

      /// <summary>
      /// Loads code model into the editor view
      /// </summary>
      private void LoadContents()
      {
         // Destroy allocated code editor
         if (_editor != null)
         {
            // Handlers are detached before disposal so the discarded editor cannot call back into
            // this adapter.
            _editor.SavingContents -= OnEditorSavingContents;
            _editor.ContentsSaved -= OnEditorContentsSaved;
            _editor.Dispose();
            _editor = null;
         }
         
         if (_view != null)
         {
            // The view is removed from the owner before it is disposed, so the owner never
            // displays a disposed element.
            _owner.Content = null;

            IDisposable d = _view as IDisposable;
            if (d != null)
            {
               d.Dispose();
            }

            _view = null;
         }

         // Without a factory or editor factory, a centered message replaces the editor and _editor
         // stays null. In that case every base Can* property returns false.
         if ((_codeFactory != null) && (_codeFactory.EditorFactory != null))
         {
            // A generator is created for the manager's project on each load and kept, because
            // OnEditorContentsSaved uses it to parse the edited text back.
            _transform = _codeFactory.CreateGenerator(this._manager.Project);
            string code = string.Empty;

            // Generate code
            using (Stream resultStream = new MemoryStream())
            using (StreamWriter resultWriter = new StreamWriter(resultStream))
            {
               XmlElement element = _manager.LoadAsXml();
               if (element != null)
               {
                  XmlElement types = null;
                  if (element.ChildNodes != null)
                  {
                     foreach (object o in element.ChildNodes)
                     {
                        XmlElement item = o as XmlElement;
                        // The first child element named "types" is taken, and the name comparison
                        // ignores case. If there is no such child, the code stays empty.
                        if ((item != null) && (string.Compare(item.Name, "types", true) == 0))
                        {
                           types = item;
                           break;
                        }
                     }

                     if (types != null)
                     {
                        // The DOM element is read through a subtree reader into an XElement, which
                        // is the form the transform accepts.
                        XElement element2 = XElement.Load(types.CreateNavigator().ReadSubtree());
                        _transform.Transform(element2, resultWriter);

                        // Read back code
                        resultWriter.Flush();
                        resultWriter.BaseStream.Seek(0, SeekOrigin.Begin);

                        using (StreamReader codeReader = new StreamReader(resultWriter.BaseStream))
                        {
                           code = codeReader.ReadToEnd();
                        }
                     }
                  }
               }
            }

            // Tabs, spaces and line breaks are removed before hashing, so edits that only change
            // layout keep the same CRC. For example, "a : INT;" and "a:INT;" both hash as
            // "a:INT;".
            _codeCrc = CommunicationsLibrary.CRC16.Compute(code.Replace("\t", string.Empty).Replace(" ", String.Empty).Replace("\r", String.Empty).Replace("\n", string.Empty));

            _view = _codeFactory.EditorFactory.CreateView(code, _mainWindow);
            // The editor is built over the view just created. Both handlers are attached so that
            // prompts and saves are routed back to this adapter.
            _editor = _codeFactory.EditorFactory.CreateEditor(_view, _mainWindow);
            _editor.SavingContents += OnEditorSavingContents;
            _editor.ContentsSaved += OnEditorContentsSaved;
         }
         else
         {
            _view = new System.Windows.Controls.TextBlock { Text = StringTable.StrEditingInTextModeIsNotSupported_, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
         }

         _owner.Content = _view;
      }

      /// <summary>
      /// Finds types element 
      /// </summary>
      /// <param name="element">Code element</param>
      /// <returns>Types element or null if not found</returns>
      private static XElement FindTypesElement(XElement element)
      {
         // A depth-first search that checks each element before its children. It returns the first
         // element whose local name is "global", including the starting element itself.
         // Non-element nodes become null through the "as" cast and are rejected by the first
         // check.
         if (element == null) return null;
         if (element.Name.LocalName == "global") return element;
         
         foreach (XNode node in element.Nodes())
         {
            XElement found = FindTypesElement(node as XElement);
            if (found != null) return found;
         }

         return null;
      }

      /// <summary>
      /// Saving contents callback
      /// </summary>
      /// <param name="sender">Sender</param>
      /// <param name="e">Event arguments</param>
      private void OnEditorContentsSaved(object sender, EventArgs e)
      {
         // Update our model
         object code = _editor.GetContents();
         // The editor's contents are turned into a string, and a null result becomes an empty
         // string.
         string xml = code != null ? code.ToString() : string.Empty;

         ushort crc = CommunicationsLibrary.CRC16.Compute(xml.Replace("\t", string.Empty).Replace(" ", String.Empty).Replace("\r", String.Empty).Replace("\n", string.Empty));

         // If the stripped text hashes the same as the last loaded or saved text, for example when
         // only indentation changed, the manager is left untouched.
         if (crc != this._codeCrc)
         {
            if (_transform != null)
            {
               // Non-empty text is parsed, and the first "global" element found is loaded as the
               // new type set.
               if (!string.IsNullOrEmpty(xml))
               {
                  XElement el = FindTypesElement(_transform.Parse(xml));
                  _manager.LoadTypesFromXml(el);
               }
               else
               {
                  // Saving empty text removes every data type and then saves the global data.
                  using (IDataTypeEditor editor = _manager.CreateDataTypeEditor())
                  {
                     // A copy of the list is taken so the loop does not enumerate the collection
                     // it is deleting from.
                     List<DataType> types = _manager.Types.ToList();
                     foreach (DataType dataType in types)
                     {
                        editor.DeleteDataType(dataType, false);
                     }

                     _manager.SaveGlobalData(true, false);
                  }
               }
            }

            // The new CRC is stored so that saving the same text again does not reload the
            // manager.
            _codeCrc = crc;
         }
      }


      //
      // IGlobalItemEditor interface
      //

      override public void SaveContents()
      {
         // Save changes
         _editor.SavingContents -= OnEditorSavingContents;
         // The prompt handler is detached for this call so that the save runs without asking, and
         // it is attached again afterwards.
         _editor.SaveContents(new CancelEventArgs { Cancel = false });
         _editor.SavingContents += OnEditorSavingContents;
      }

      override public void Add(object sender)
      {
         throw new NotSupportedException();
      }

      override public void ImportGlobalItems(object sender)
      {
         using (IDataTypeEditor dataTypeEditor = _manager.CreateDataTypeEditor())
         {
            // The import wizard runs as a child dialog with a data-type editor, and ImportExecuted
            // is called once the dialog returns, before the editor is disposed.
            MPSingletons.MainWindow.ShowChildDialog(sender as System.Windows.FrameworkElement, ImportTypesWizard.CreateImportWizard(_manager, dataTypeEditor), true);
            dataTypeEditor.ImportExecuted();
         }

         // The text is regenerated from the manager so that imported types appear. This reload
         // replaces the current editor without saving it.
         LoadContents();
      }

      override public void ExportGlobalItems(object sender)
      {
         MPSingletons.MainWindow.ShowChildDialog(sender as System.Windows.FrameworkElement, ExportTypesWizard.CreateExportWizard(_manager, String.Empty), true);
      }

      override public void Dispose()
      {
         // The owner is cleared and the editor released only when a view exists. Handlers are
         // detached before the editor is disposed.
         if (_view != null)
         {
            _owner.Content = null;

            _view = null;

            if (_editor != null)
            {
               _editor.SavingContents -= OnEditorSavingContents;
               _editor.ContentsSaved -= OnEditorContentsSaved;
               _editor.Dispose();
               _editor = null;
            }
         }
      }
   }

   /// <summary>
   /// This class is used to edit Variable items in the text editor mode.
   /// </summary>
   internal class VariablesEditorAdapterForText : BaseGlobalItemEditorAdapterForText
   {
      /// <summary>
      /// Code generator factory instance
      /// </summary>
      private IProgramGeneratorFactory _codeFactory;

      /// <summary>
      /// Displayed view
      /// </summary>
      private FrameworkElement _view;

      /// <summary>
      /// Code generator instance
      /// </summary>
      private IXmlTransform _transform;

      /// <summary>
      /// Owner of created view
      /// </summary>
      private System.Windows.Controls.ContentControl _owner;

      /// <summary>
      /// Under laying project
      /// </summary>
      private GlobalDataManager _manager;

      /// <summary>
      /// Main window instance
      /// </summary>
      private IMainWindow _mainWindow;

      /// <summary>
      /// Last updated CRC from XML presenter bevore host switch into another view
      /// </summary>
      private ushort _codeCrc;

      /// <summary>
      /// Class constructor
      /// </summary>
      /// <param name="manager">Under laying project</param>
      /// <param name="codeFactory">Transformation factory</param>
      /// <param name="owner">Owner of created view</param>
      /// <param name="mainWindow">Main window instance</param>
      public VariablesEditorAdapterForText(GlobalDataManager manager, IProgramGeneratorFactory codeFactory, System.Windows.Controls.ContentControl owner, IMainWindow mainWindow) :
         base(owner)
      {
         _mainWindow = mainWindow;
         _codeFactory = codeFactory;
         _manager = manager;
         _owner = owner;
         LoadContents();
      }

      /// <summary>
      /// Loads code model into the editor view
      /// </summary>
      private void LoadContents()
      {
         // Destroy allocated code editor
         if (_editor != null)
         {
            _editor.SavingContents -= OnEditorSavingContents;
            _editor.ContentsSaved -= OnEditorContentsSaved;
            _editor.Dispose();
            _editor = null;
         }

         if (_view != null)
         {
            _owner.Content = null;

            IDisposable d = _view as IDisposable;
            if (d != null)
            {
               d.Dispose();
            }

            _view = null;
         }

         if ((_codeFactory != null) && (_codeFactory.EditorFactory != null))
         {
            _transform = _codeFactory.CreateGenerator(this._manager.Project);
            string code = string.Empty;

            // Generate code
            using (Stream resultStream = new MemoryStream())
            using (StreamWriter resultWriter = new StreamWriter(resultStream))
            {
               XmlElement element = _manager.LoadAsXml();
               if (element != null)
               {
                  XmlElement variables = null;
                  if (element.ChildNodes != null)
                  {
                     foreach (object o in element.ChildNodes)
                     {
                        XmlElement item = o as XmlElement;
                        // The first child element named "variables" is taken, again ignoring case.
                        if ((item != null) && (string.Compare(item.Name, "variables", true) == 0))
                        {
                           variables = item;
                           break;
                        }
                     }

                     if (variables != null)
                     {
                        XElement element2 = XElement.Load(variables.CreateNavigator().ReadSubtree());
                        _transform.Transform(element2, resultWriter);

                        // Read back code
                        resultWriter.Flush();
                        resultWriter.BaseStream.Seek(0, SeekOrigin.Begin);

                        using (StreamReader codeReader = new StreamReader(resultWriter.BaseStream))
                        {
                           code = codeReader.ReadToEnd();
                        }
                     }
                  }
               }
            }

            if (string.IsNullOrEmpty(code))
            {
               // When no variables text was produced, the editor starts with an empty global
               // variable block. Its CRC is taken below, so saving it unchanged does not reload
               // the manager.
               code = "VAR_GLOBAL\r\nEND_VAR";
            }

            _codeCrc = CommunicationsLibrary.CRC16.Compute(code.Replace("\t", string.Empty).Replace(" ", String.Empty).Replace("\r", String.Empty).Replace("\n", string.Empty));

            _view = _codeFactory.EditorFactory.CreateView(code, _mainWindow);
            _editor = _codeFactory.EditorFactory.CreateEditor(_view, _mainWindow);
            _editor.SavingContents += OnEditorSavingContents;
            _editor.ContentsSaved += OnEditorContentsSaved;
         }
         else
         {
            _view = new System.Windows.Controls.TextBlock { Text = StringTable.StrEditingInTextModeIsNotSupported_, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
         }

         _owner.Content = _view;
      }

      /// <summary>
      /// Finds types element 
      /// </summary>
      /// <param name="element">Code element</param>
      /// <returns>Types element or null if not found</returns>
      private static XElement FindVariablesElement(XElement element)
      {
         if (element == null) return null;
         if (element.Name.LocalName == "global") return element;

         foreach (XNode node in element.Nodes())
         {
            XElement found = FindVariablesElement(node as XElement);
            if (found != null) return found;
         }

         return null;
      }

      /// <summary>
      /// Saving contents callback
      /// </summary>
      /// <param name="sender">Sender</param>
      /// <param name="e">Event arguments</param>
      private void OnEditorContentsSaved(object sender, EventArgs e)
      {
         // Update our model
         object code = _editor.GetContents();
         string xml = code != null ? code.ToString() : string.Empty;

         ushort crc = CommunicationsLibrary.CRC16.Compute(xml.Replace("\t", string.Empty).Replace(" ", String.Empty).Replace("\r", String.Empty).Replace("\n", string.Empty));

         if (crc != this._codeCrc)
         {
            if (_transform != null)
            {
               // Unlike the data-type adapter, there is no separate path for empty text. Every
               // changed text is parsed, and its first "global" element is passed to
               // LoadVariablesFromXml.
               XElement el = FindVariablesElement(_transform.Parse(xml));
               _manager.LoadVariablesFromXml(el);
            }

            _codeCrc = crc;
         }
      }


      //
      // IGlobalItemEditor interface
      //

      override public void SaveContents()
      {
         // Save changes
         _editor.SavingContents -= OnEditorSavingContents;
         _editor.SaveContents(new CancelEventArgs { Cancel = false });
         _editor.SavingContents += OnEditorSavingContents;
      }

      override public void Add(object sender)
      {
         throw new NotSupportedException();
      }

      override public void ImportGlobalItems(object sender)
      {
         // Variables in text mode offer no import or export, so both methods throw.
         throw new NotSupportedException();
      }

      override public void ExportGlobalItems(object sender)
      {
         throw new NotSupportedException();
      }

      override public void Dispose()
      {
         if (_view != null)
         {
            _owner.Content = null;

            _view = null;

            if (_editor != null)
            {
               _editor.SavingContents -= OnEditorSavingContents;
               _editor.ContentsSaved -= OnEditorContentsSaved;
               _editor.Dispose();
               _editor = null;
            }
         }
      }
   }

   /// <summary>
   /// Tags have no text editor. _editor is never assigned, so every base Can* property and
   /// IsModified report false.
   /// </summary>
   class TagsEditorAdapterForText : BaseGlobalItemEditorAdapterForText
   {
      public TagsEditorAdapterForText(System.Windows.Controls.ContentControl owner) :
         base(owner)
      {}

      public override void Dispose()
      {
         // Disposal also throws, so callers that dispose this adapter receive
         // NotSupportedException.
         throw new NotSupportedException();
      }

      public override void ExportGlobalItems(object sender)
      {
         throw new NotSupportedException();
      }

      public override void ImportGlobalItems(object sender)
      {
         throw new NotSupportedException();
      }

      public override void SaveContents()
      {
         throw new NotSupportedException();
      }

      public override void Add(object sender)
      {
         throw new NotSupportedException();
      }
   }
}
