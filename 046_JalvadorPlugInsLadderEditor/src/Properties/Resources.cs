namespace Jalvador.PlugIns.LadderEditor.Properties {
    /// <summary>
    ///   The plug-in's name and description for the plug-in manager, read through the keys
    ///   "FriendlyName" and "DescriptionID" that JalvadorLadderEditorPlugInInfo passes.
    /// </summary>
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal Resources() {
        }
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jalvador.PlugIns.LadderEditor.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
    }
}
