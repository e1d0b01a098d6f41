/*
 * Stores and restores per-editor user settings of IEC program editors as XML in an XmlRegistry,
 * and keeps those entries in step when programs are deleted or renamed. All programs of one IEC
 * project share one registry entry keyed by the project's hibernation id; beneath its Document
 * element each program has a child named after the program. That child holds a Document for the
 * main editor, plus one node per SFC child editor holding its own Document. Serialize creates
 * missing nodes along this path; Deserialize, DeleteItemsContent and RenameItemsContent only look
 * nodes up, so they never add anything to the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    #region IECDocumentContentSerializer [INTERNAL]

    /// <summary>
    /// Registers with the base under the "IEC" key and overrides how the hibernation id is found
    /// for IEC editors and program items.
    /// </summary>
    internal class IECDocumentContentSerializer : DocumentContentSerializerBase
    {
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public IECDocumentContentSerializer()
            : base("IEC")
        { }

        #region DocumentContentSerializerBase Members

        /// <summary>
        /// The id comes from the owning IEC project's display name rather than from the program, so
        /// every editor of one project maps to the same registry entry; a null control gives an
        /// empty id, which Serialize and Deserialize treat as nothing to do.
        /// </summary>
        protected override string GenerateHibernationIdFor(IDocumentControl content)
        {
            if (content != null)
            {
                K5EditorControl editor = content as K5EditorControl;
                var item = editor.Container.DataContext as IECItem;
                return base.GenerateHibernationIdFor(item.IECProject.DisplayName);
            }
            return string.Empty;
        }

        /// <summary>
        /// Gives the program display name used as the element name of the program node, so it must
        /// be a valid XML name for XElement to accept it.
        /// </summary>
        private string ProgramNameFromEditor(IDocumentControl content)
        {
            if (content != null)
            {
                K5EditorControl editor = content as K5EditorControl;
                var item = editor.Container.DataContext as IECItem;
                return item.DisplayName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Combines level and item id behind a letter prefix, e.g. level 2 and item 17 give "L2_17",
        /// so the result is a valid XML name.
        /// </summary>
        private string SfcChildNameFromEditor(SFCChildContext context)
        {
            return string.Format("L{0}_{1}", context.Level, context.ItemID);
        }

        /// <summary>
        /// Returns the Document element under the registry content stored under name, or null when
        /// the registry is null or, with create false, nothing is stored yet.
        /// </summary>
        private XElement FindOrCreateRoot(XmlRegistry registry, string name, bool create)
        {
            if (registry != null)
            {
                XElement root = null;
                // The loop ends only once GetXmlContent returns an element, or at once when create
                // is false and nothing is stored.
                while (root == null)
                {
                    root = registry.GetXmlContent(name);
                    if (root == null)
                    {
                        if (create == false)
                            break;
                        // nothing currently available, force creation of root element
                        registry.SetXmlContent(name, null);   // passing null as 2nd aprameter := do not create Document node
                    }
                }
                // Document is looked up or added under the root with the same create flag, so a
                // read-only lookup never changes the registry.
                return FindOrCreateChild(root, "Document", create);
            }
            return null;
        }

        /// <summary>
        /// Returns the first child with the given name, adding an empty one first when none exists
        /// and create is true; a null parent gives null.
        /// </summary>
        private XElement FindOrCreateChild(XElement parent, string name, bool create)
        {
            if (parent != null)
            {

                XElement child = null;
                while (child == null)
                {
                    child = parent.Element(name);
                    if (child == null)
                    {
                        if (create == false)
                            break;
                        // After adding, the loop reads the child back through Element so the
                        // returned element is the one now in the tree.
                        parent.Add(new XElement(name));
                    }
                }
                return child;
            }
            return null;
        }

        /// <summary>
        /// A program sub item is mapped to its parent program, so settings are always handled at
        /// program level; other item kinds give null.
        /// </summary>
        private ProjectItemProgram ProgramFromItem(IItemBase item)
        {
            var program = item as ProjectItemProgram;
            if (program == null)
            {
                var subProgram = item as ProgramSubItem;
                if (subProgram != null)
                    program = subProgram.Program;
            }
            return program;
        }

        /// <summary>
        /// Writes the editor's UserSettings under project entry, program node and, for an SFC child
        /// editor, its level/item node; other controls are skipped.
        /// </summary>
        public override void Serialize(XmlRegistry registry, IDocumentControl document, bool userSettings)
        {
            if (userSettings == false)
                return;     // the iec doc content serialization does not use workspace settings [yet]

            // An empty id means there is no control and nothing is written.
            string hibernationId = GenerateHibernationIdFor(document);
            if (userSettings && String.IsNullOrEmpty(hibernationId) == false)
            {
                XElement root = FindOrCreateRoot(registry, hibernationId, true);
                if (root != null)
                {
                    K5EditorControl editor = document as K5EditorControl;

                    IDocumentControlSettings settings = document.Settings;
                    if (settings != null)
                    {
                        IXmlSerializable content = settings.UserSettings;
                        if (content != null && editor != null)
                        {
                            XElement programNode = FindOrCreateChild(root, ProgramNameFromEditor(document), true);
                            // The new XML is built before any old node is removed; a null result
                            // means the settings have nothing to keep.
                            XElement newDocument = content.ToXml("Document");
                            // A null SFCChildContext marks the main program editor, whose Document
                            // sits directly under the program node.
                            if (editor.SFCChildContext == null)
                            {   // main editor
                                // remove existing document node
                                XElement oldDocument = programNode.Element("Document");
                                if (oldDocument != null)
                                    oldDocument.Remove();
                                if (newDocument != null)
                                    programNode.Add(newDocument);
                            }
                            else
                            {   // SFC child editor
                                // For level 2 and item 17 this is the node "L2_17" under the
                                // program node.
                                XElement editorNode = FindOrCreateChild(programNode, SfcChildNameFromEditor(editor.SFCChildContext), true);
                                if (editorNode != null)
                                {
                                    // When there is nothing to store the whole SFC child node is
                                    // dropped, including the node just created above.
                                    if (newDocument == null)
                                        editorNode.Remove();    // only cleanup
                                    else
                                    {
                                        var oldDocument = editorNode.Element("Document");
                                        if (oldDocument != null)
                                            oldDocument.Remove();   // cleanup existing
                                        editorNode.Add(newDocument);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors Serialize: reads the same path but with create false throughout, and hands the
        /// found Document to the settings' FromXml; any missing node just leaves the settings
        /// unchanged.
        /// </summary>
        public override void Deserialize(XmlRegistry registry, IDocumentControl document, bool userSettings)
        {
            if(userSettings == false)
                return;     // the iec doc content serialization does not use workspace settings [yet]

            string hibernationId = GenerateHibernationIdFor(document);
            if (userSettings && String.IsNullOrEmpty(hibernationId) == false)
            {
                XElement root = FindOrCreateRoot(registry, hibernationId, false);
                if (root != null)
                {
                    K5EditorControl editor = document as K5EditorControl;

                    IDocumentControlSettings settings = document.Settings;
                    if (settings != null)
                    {
                            IXmlSerializable content = settings.UserSettings;
                            if (content != null && editor != null)
                            {
                                XElement programNode = FindOrCreateChild(root, ProgramNameFromEditor(document), false);
                                if (programNode != null)
                                {
                                    if (editor.SFCChildContext == null)
                                    {   // main editor
                                        XElement docNode = programNode.Element("Document");
                                        if (docNode != null)
                                            content.FromXml(docNode);
                                    }
                                    else
                                    {   // SFC child editor
                                        XElement editorNode = FindOrCreateChild(programNode, SfcChildNameFromEditor(editor.SFCChildContext), false);
                                        if (editorNode != null)
                                        {
                                            XElement docNode = editorNode.Element("Document");
                                            if (docNode != null)
                                                content.FromXml(docNode);
                                        }
                                    }
                                }
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the serialized settings for the speciefied item.
        /// Used to remove editor settings for item that is about to be removed from project.
        /// </summary>
        /// <param name="registry"></param>
        /// <param name="item"></param>
        public override void DeleteItemsContent(XmlRegistry registry, IItemBase item)
        {
            // Project items keep their settings in a whole registry entry, which the base class
            // removes.
            if (item is IProjectItem)
            {
                base.DeleteItemsContent(registry, item);
                return; // can cast to IProjectItem, is handled by base
            }
            // For a program or a program sub item only that program's node is removed, together
            // with the main and every SFC child editor Document under it.
            ProjectItemProgram program = ProgramFromItem(item);
            if (program != null)
            {
                // we have to delete only the program subnode
                string id = base.GenerateHibernationIdFor(program.IECProject.DisplayName);
                // The id is built from the project display name, the same way
                // GenerateHibernationIdFor does it for an open editor.
                if (String.IsNullOrEmpty(id) == false)
                {
                    var root = FindOrCreateRoot(registry, id, false);
                    if (root != null)
                    {
                        var node = FindOrCreateChild(root, program.DisplayName, false);
                        if (node != null)
                            node.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Renames the serialization node for the specified IECProgram to the specified new name.
        /// </summary>
        /// <param name="registry"></param>
        /// <param name="item"></param>
        /// <param name="newName"></param>
        public override void RenameItemsContent(XmlRegistry registry, IItemBase item, string newName)
        {
            if (item is IProjectItem)
            {
                base.RenameItemsContent(registry, item, newName);
                return; // can cast to IProjectItem, is handled by base
            }
            // Renaming the program node keeps its settings reachable under the new program name;
            // for a sub item the parent program's node is the one renamed.
            ProjectItemProgram program = ProgramFromItem(item);
            if (program != null)
            {
                // we have to rename only the program subnode
                string id = base.GenerateHibernationIdFor(program.IECProject.DisplayName);
                if (String.IsNullOrEmpty(id) == false)
                {
                    var root = FindOrCreateRoot(registry, id, false);
                    if (root != null)
                    {
                        // Setting Name moves the whole subtree, so SFC child nodes keep their
                        // settings too.
                        var node = FindOrCreateChild(root, program.DisplayName, false);
                        if (node != null)
                            node.Name = newName;
                    }
                }
            }
        }

        #endregion
    }

    #endregion
}
