/*
 * Base class for plug-in descriptions. It turns resource IDs into a localized friendly name and
 * description on each read, and it keeps a factory delegate that creates the plug-in. The
 * constructor sorts its loose optional arguments by type into settings defaults, settings page
 * types and diagnostic categories. Subclasses supply Acknowledgements, and
 * GetAcknowledgementsFromResources can pull those blocks from a resource dictionary.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Documents;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public abstract class PlugInInfoBase : IPlugInInfo
    {
        private readonly ResourceManager _resourceManager;
        private readonly string _friendlyNameID;
        private readonly string _descriptionID;
        private System.Func<IPlugIn> _instanceCreator;

        public abstract IEnumerable<Block> Acknowledgements { get; }

        /// <summary>
        /// Looked up on every read, so it follows the current UI culture; any lookup failure yields
        /// null instead of an exception.
        /// </summary>
        public string FriendlyName
        {
            get 
            { 
                try
                {
                    return _resourceManager.GetString(_friendlyNameID); 
                }
                catch (System.Exception)
                {
                    return null;
                }
            }
        }

        public string Description
        {
            get
            {
                try
                {
                    return _resourceManager.GetString(_descriptionID);
                }
                catch (System.Exception)
                {
                    return null;
                }
            }
        }

        public System.Collections.Generic.IEnumerable<ApplicationSettingsBase> SettingsDefaults { get; private set; }

        public System.Collections.Generic.IEnumerable<System.Type> SettingsPageTypes { get; private set; }

        public IEnumerable<DiagnosticEvent> DiagnosticsCategories { get; private set; }

        public virtual System.Func<IPlugIn> InstanceCreator 
        { 
            get { return _instanceCreator; } 
        }

        public virtual System.Collections.Generic.IEnumerable<AssemblyInfo> DependantAssemblies
        {
            get
            {
                return System.Linq.Enumerable.Empty<AssemblyInfo>();
            }
        }

        public virtual void WriteInfo(WritePair writer)
        {
            writer("Name", FriendlyName);
        }

        /// <summary>
        /// resourceManager and instanceCreator are required. The resource IDs are not checked, and
        /// a missing or null ID just makes the name or description null.
        /// </summary>
        public PlugInInfoBase(ResourceManager resourceManager, string friendlyNameID, string descriptionID, System.Func<IPlugIn> instanceCreator, params object[] optionalParams)
        {
            if (resourceManager == null)
                throw new System.ArgumentNullException("resourceManager");

            _resourceManager = resourceManager;

            _friendlyNameID = friendlyNameID;
            _descriptionID = descriptionID;

            if (instanceCreator == null)
                throw new System.ArgumentNullException("instanceCreator");

            _instanceCreator = instanceCreator;

            // Each argument is kept only if it matches one of three types, and the results are
            // copied into arrays. Example: (settings, typeof(MyPage), typeof(string), 5) keeps
            // settings as a default and keeps MyPage only if it implements ISettingsPage;
            // typeof(string) and 5 are dropped.
            SettingsDefaults = System.Linq.Enumerable.ToArray<ApplicationSettingsBase>(System.Linq.Enumerable.OfType<ApplicationSettingsBase>(optionalParams));
            SettingsPageTypes = System.Linq.Enumerable.ToArray<System.Type>(System.Linq.Enumerable.Where<System.Type>(System.Linq.Enumerable.OfType<System.Type>(optionalParams), 
                                                                                                 (System.Type type) => { return type.GetInterfaces().Contains(typeof(ISettingsPage)); }));
            DiagnosticsCategories = System.Linq.Enumerable.ToArray<DiagnosticEvent>(System.Linq.Enumerable.OfType<DiagnosticEvent>(optionalParams));
        }

        /// <summary>
        /// Throws on a null dictionary and returns null when the Acknowledgements entry is absent
        /// or is not a FlowDocument.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Block> GetAcknowledgementsFromResources(ResourceDictionary dictionary)
        {
            if (dictionary == null)
                throw new System.ArgumentNullException("dictionary");

            var flowDoc = dictionary["Acknowledgements"] as FlowDocument;
            if (flowDoc == null)
                return null;

            return flowDoc.Blocks;
        }
    }
}
