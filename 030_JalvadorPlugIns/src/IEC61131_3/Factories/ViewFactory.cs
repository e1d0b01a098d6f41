/*
 * Maps IEC model types to the editor views that edit them and builds those views on request. The
 * static constructor fills a static list of registrations. A lookup walks the model's base class
 * chain, and among the matches the highest priority wins. The ST and free-form ladder
 * registrations are rebuilt whenever the matching editor setting changes, so new views follow the
 * user's preference. Views are created through Activator with the model as constructor argument,
 * and items in protected containers are refused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Views;
using Jalvador.PlugIns.IEC61131_3.Views.Ladder;

namespace Jalvador.PlugIns.IEC61131_3.Factories
{
    public static class ViewFactory
    {
        /// <summary>
        /// One registration: the model type, the view type, the creator delegates, and a priority
        /// that is read through a delegate at lookup time.
        /// </summary>
        class ViewFactoryInstance
        {
            public Type ModelType;
            public Type ViewType;
            public Func<IECObject, IItemView> Creator;
            public Func<int> Priority;
            /// <summary>
            /// Set only when the registration asked for a child creator. It is null otherwise, and
            /// CreateChildView&lt;T&gt; then returns null.
            /// </summary>
            public Func<IECObjectPOU_SFC, LoadSaveSFCChildDelegate, LoadSaveSFCChildDelegate, K5EditSFC, IECObjectPOU_SFC.Level2Item, int, IItemView> ChildCreator;
        }

        static List<ViewFactoryInstance> _factories;
        static ViewFactory()
        {
            _factories = new List<ViewFactoryInstance>();
            EditorSettings.Default.PropertyChanged += OnEditorSettingsPropertyChanged;

            // Passing true also registers the view as an SFC child editor. That applies to FBD, IL
            // and LD here, and to FFLD and ST inside their helpers.
            RegisterViewForModel<IECObjectPOU_FBD, K5EditFBD>(true);
            RegisterViewForModel<IECObjectPOU_IL, K5EditST>(true);
            RegisterViewForModel<IECObjectPOU_LD, K5EditLD>(true);
            RegisterFFLDEditor();
            RegisterViewForModel<IECObjectPOU_SFC, K5EditSFC>(false);
            RegisterSTEditor();
            RegisterViewForModel<IECObjectSpyList, K5EditSpyList>(false);
            RegisterViewForModel<IECObjectGroup, JalvadorEditVars>(false);
            RegisterViewForModel<IECObjectRecipe, JalvadorEditRecipe>(false);
            RegisterViewForModel<IECObjectGlobalDefines, JalvadorEditGlobalDefines>(false);
            RegisterViewForModel<IECObjectBindings, JalvadorEditBindingsGuided>(false);
        }
        static void RegisterSTEditor()
        {
            // The unregister call removes every registration whose model type is IECObjectPOU_ST
            // or one of its base classes, so exactly one ST registration remains afterwards.
            UnregisterViewForModel<IECObjectPOU_ST>();
            if (EditorSettings.Default.EnableAdvancedST)
                RegisterViewForModel<IECObjectPOU_ST, JalvadorEditST>(true);
            else
                RegisterViewForModel<IECObjectPOU_ST, K5EditST>(true);
        }
        /// <summary>
        /// Both ladder editors stay registered. The priorities make the Jalvador editor win (1 against
        /// -1) when it is preferred, and the K5 editor win (1 against 0) otherwise.
        /// </summary>
        static void RegisterFFLDEditor()
        {
            UnregisterViewForModel<IECObjectPOU_FFLD>();
            // When the Jalvador editor is not supported, only the K5 editor is registered.
            if (JalvadorLadderEditor.IsSupported)
            {
                RegisterViewForModel<IECObjectPOU_FFLD, JalvadorLadderEditor>(true, EditorSettings.Default.UseJalvadorLadderEditor ? 1 : 0);
            }
            // K5 is registered after the Jalvador editor. Order only matters on a tie, and these
            // priorities never produce one.
            RegisterViewForModel<IECObjectPOU_FFLD, K5EditFFLD>(true, EditorSettings.Default.UseJalvadorLadderEditor ? -1 : 1);
        }

        /// <summary>
        /// Only these two setting names trigger re-registration; every other property change is
        /// ignored. The names are matched as literal strings.
        /// </summary>
        static void OnEditorSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "EnableAdvancedST":
                    // re register
                    RegisterSTEditor();
                    break;
                case "UseJalvadorLadderEditor":
                    RegisterFFLDEditor();
                    break;
            }
        }


        /// <summary>
        /// FindFactoryFor only picks this creator for items whose class is T or derives from T, so
        /// the cast succeeds. Activator needs a TView constructor that accepts the model, or it
        /// throws MissingMethodException.
        /// </summary>
        static IItemView CreateViewT<T, TView>(IECObject model)
            where T : IECObject
        {
            T practicalModel = model as T;
            if (practicalModel.Container.IsProtected)
                throw new InvalidOperationException("Can not edit protected item");
            return Activator.CreateInstance(typeof(TView), practicalModel) as IItemView;
        }

        /// <summary>
        /// Applies the same protection check, against the SFC program's container. TView needs a
        /// constructor that takes these six arguments in this order.
        /// </summary>
        static IItemView CreateChildView<T, TView>(IECObjectPOU_SFC program, LoadSaveSFCChildDelegate _sfcLoad, LoadSaveSFCChildDelegate _sfcSave, K5EditSFC sfcParent, IECObjectPOU_SFC.Level2Item sfcChildType, int sfcChildID)
            where T : IECObject
        {
            if (program.Container.IsProtected)
                throw new InvalidOperationException("Can not edit protected item");
            return Activator.CreateInstance(typeof(TView), program, _sfcLoad, _sfcSave, sfcParent, sfcChildType, sfcChildID) as IItemView;
        }

        /// <summary>
        /// Follows only the base class chain and ignores interfaces. For example, an
        /// IECObjectPOU_ST matches a registration for IECObjectPOU_ST or for any base class of it.
        /// </summary>
        static bool IsOfType(Type thisType, Type baseType)
        {
            if (thisType == null || baseType == null)
                return false;
            if (thisType == baseType)
                return true;
            return IsOfType(thisType.BaseType, baseType);
        }
        static ViewFactoryInstance FindFactoryFor(IECObject item)
        {
            return FindFactoryFor(item == null ? null : item.GetType());
        }
        /// <summary>
        /// Strict less-than keeps the earlier registration when priorities are equal. So for two
        /// matching registrations with priority 0, the first one added wins, even if the second is
        /// for a more specific type.
        /// </summary>
        static ViewFactoryInstance FindFactoryFor(Type modelType)
        {
            if (modelType == null)
                return null;
            ViewFactoryInstance current = null;
            foreach (var candidate in _factories)
            {
                if (IsOfType(modelType, candidate.ModelType))
                {
                    if (current == null
                        || current.Priority() < candidate.Priority())
                        current = candidate;
                }
            }
            return current;
        }
        /// <summary>
        /// Returns every match in registration order, whatever its priority; a null type gives an
        /// empty sequence.
        /// </summary>
        static IEnumerable<ViewFactoryInstance> EnumFactoriesFor(Type modelType)
        {
            if (modelType == null)
                return Enumerable.Empty<ViewFactoryInstance>();
            List<ViewFactoryInstance> current = new List<ViewFactoryInstance>();
            foreach (var candidate in _factories)
            {
                if (IsOfType(modelType, candidate.ModelType))
                {
                    current.Add(candidate);
                }
            }
            return current;
        }

        /// <summary>
        /// The priority is captured in a closure. A new value therefore needs a fresh registration,
        /// which the settings handler does.
        /// </summary>
        static void RegisterViewForModel<T, TView>(bool registerChildCreator, int priority = 0)
            where T : IECObject
        {
            Func<IECObject, IItemView> creator = CreateViewT<T, TView>;
            Func<IECObjectPOU_SFC, LoadSaveSFCChildDelegate, LoadSaveSFCChildDelegate, K5EditSFC, IECObjectPOU_SFC.Level2Item, int, IItemView> childCreator = null;
            if (registerChildCreator)
                childCreator = CreateChildView<T, TView>;
            _factories.Add(
                new ViewFactoryInstance()
                                      {
                                          ModelType = typeof(T),
                                          ViewType = typeof(TView),
                                          Creator = creator,
                                          ChildCreator = childCreator,
                                          Priority = () => priority
                                      }
                );
        }
        /// <summary>
        /// Repeats the lookup until nothing matches, removing the highest-priority match on each
        /// pass, so base-class registrations are removed too.
        /// </summary>
        static void UnregisterViewForModel<T>()
            where T : IECObject
        {
            ViewFactoryInstance current;
            do
            {
                current = FindFactoryFor(typeof(T));
                if (current != null)
                    _factories.Remove(current);
            }
            while (current != null);
        }

        /// <summary>
        /// A null item finds no factory and yields null.
        /// </summary>
        public static IItemView CreateView(IECObject item)
        {
            ViewFactoryInstance factory = FindFactoryFor(item);
            if (factory != null && factory.Creator != null)
                return factory.Creator(item);
            return null;
        }

        /// <summary>
        /// Looks up the registration by T, not by the program's runtime type, and uses only
        /// registrations made with a child creator.
        /// </summary>
        public static IItemView CreateChildView<T>(IECObjectPOU_SFC program, LoadSaveSFCChildDelegate _sfcLoad, LoadSaveSFCChildDelegate _sfcSave, K5EditSFC sfcParent, IECObjectPOU_SFC.Level2Item sfcChildType, int sfcChildID)
            where T : IECObjectPOU
        {
            ViewFactoryInstance factory = FindFactoryFor(typeof(T));
            if (factory != null && factory.ChildCreator != null)
                return factory.ChildCreator(program, _sfcLoad, _sfcSave, sfcParent, sfcChildType, sfcChildID);
            return null;
        }
    }
}
