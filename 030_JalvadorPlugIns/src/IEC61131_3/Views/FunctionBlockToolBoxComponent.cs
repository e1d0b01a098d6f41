/*
 * Presents function block descriptions as toolbox entries and groups them into toolbox categories.
 * FillCategories walks every block, wraps each one in a FunctionBlockToolBoxComponent, files it
 * under its LibName and registers it with a fresh listener. It then turns each group into a
 * name-sorted ToolBoxCategory. The caller's own UDFB category object can be passed in and reused
 * across refills.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.ToolBox;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public class FunctionBlockToolBoxComponent : ToolBoxComponentBase
    {
        private FunctionBlockInfo _blockInfo;

        /// <summary>
        /// The source object is handed to the base toolbox component; FillCategories passes the
        /// whole block sequence here.
        /// </summary>
        public FunctionBlockToolBoxComponent(FunctionBlockInfo blockInfo, Object source) : base(source)
        {
            _blockInfo = blockInfo;
        }

        public override String Name
        {
            get { return _blockInfo.DisplayName; }
        }

        /// <summary>
        /// Id is the same display name as Name, so two blocks with equal display names share an Id.
        /// </summary>
        public override string Id
        {
            get { return _blockInfo.DisplayName; }
        }

        public override ResourceKey IconKey
        {
            get { return _blockInfo.IconKey; }
        }

        public override void DoDragDrop(DependencyObject source)
        {
            _blockInfo.DoDragDrop(source);
        }

        /// <summary>
        /// An empty or null block comment falls back to the display name, so the tooltip text is
        /// never empty.
        /// </summary>
        public override String Comment
        {
            get
            {
                var comment = _blockInfo.Comment;
                return (!String.IsNullOrEmpty(comment)) ? comment : _blockInfo.DisplayName;
            }
        }

        public override String Description
        {
            get
            {
                var description = _blockInfo.DetailedInfo;
                return (!String.IsNullOrEmpty(description)) ? description : _blockInfo.DisplayName;
            }
        }

        public FunctionBlockInfo FunctionBlock
        {
            get { return _blockInfo; }
        }

        public static String CategoryUdfbsName
        {
            get
            {
                return Localizable.TitleMyUDFBS;
            }
        }

        public static String CategoryStructuresName
        {
            get { return Localizable.TitleStructures; }
        }

        public static String CategoryUnionsName
        {
            get { return Localizable.TitleUnions; }
        }


        /// <summary>
        /// The categories and listener arguments are always replaced with new objects, so whatever
        /// the caller passed in is dropped. Only categoryUdfb is read as input.
        /// </summary>
        public static void FillCategories(ref List<ToolBoxCategory> categories, 
            ref ToolBoxComponentListener listener, 
            IEnumerable<FunctionBlockInfo> allFunctionBlocks,
            bool keepOriginalLibNames,
            ref ToolBoxCategory categoryUdfb)
        {
            listener = new ToolBoxComponentListener();
            categories = new List<ToolBoxCategory>();

            var categoryList = new Dictionary<string, List<IToolBoxComponent>>();

            foreach (var blockInfo in allFunctionBlocks)
            {
                // Blocks in the structures or unions libraries are left out unless the setting
                // allows them, and they are not added to the listener either.
                if (!Settings.Default.ShowStructuresInToolbox &&
                    (blockInfo.LibName == CategoryStructuresName || blockInfo.LibName == CategoryUnionsName))
                    continue;

                // A null LibName would make the dictionary lookup throw ArgumentNullException.
                if (!categoryList.ContainsKey(blockInfo.LibName))
                    categoryList[blockInfo.LibName] = new List<IToolBoxComponent>();
                var component = new FunctionBlockToolBoxComponent(blockInfo, allFunctionBlocks);
                categoryList[blockInfo.LibName].Add(component);
                listener.Components.Add(component);
            }

            // Categories are added in the dictionary's enumeration order; only the entries inside
            // each category are sorted.
            foreach (var catName in categoryList.Keys)
            {
                var liRet = categoryList[catName].ToObservableCollectionEx();
                liRet.Sort((c1, c2) => c1.Name.CompareTo(c2.Name));

                var name = catName;
                ToolBoxCategory category = null;
                // The UDFB title is matched ignoring case. An existing categoryUdfb is reused as
                // is, and the newly sorted list is not passed to it here.
                if (String.Compare(FunctionBlockToolBoxComponent.CategoryUdfbsName, catName, true) == 0)
                {
                    if (categoryUdfb==null)
                        category = categoryUdfb = new ToolBoxCategory(name, liRet);
                    else category = categoryUdfb;
                }
                else
                    category = new ToolBoxCategory(name, liRet);
                categories.Add(category);

                
            }
        }
    }
}
