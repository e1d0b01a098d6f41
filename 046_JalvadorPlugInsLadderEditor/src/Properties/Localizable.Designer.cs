namespace Jalvador.PlugIns.LadderEditor.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Localizable {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Localizable() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jalvador.PlugIns.LadderEditor.Properties.Localizable", typeof(Localizable).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Block.
        /// </summary>
        public static string StrAddBlock {
            get {
                return ResourceManager.GetString("StrAddBlock", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add new block parallel (below).
        /// </summary>
        public static string StrAddBlockParallel_below_ {
            get {
                return ResourceManager.GetString("StrAddBlockParallel_below_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Branch.
        /// </summary>
        public static string StrAddBranch {
            get {
                return ResourceManager.GetString("StrAddBranch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Coil.
        /// </summary>
        public static string StrAddCoil {
            get {
                return ResourceManager.GetString("StrAddCoil", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Contact.
        /// </summary>
        public static string StrAddContact {
            get {
                return ResourceManager.GetString("StrAddContact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add new contact parallel (below).
        /// </summary>
        public static string StrAddContactParallel_below_ {
            get {
                return ResourceManager.GetString("StrAddContactParallel_below_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add data In.
        /// </summary>
        public static string StrAddDataIn {
            get {
                return ResourceManager.GetString("StrAddDataIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add data Out.
        /// </summary>
        public static string StrAddDataOut {
            get {
                return ResourceManager.GetString("StrAddDataOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add inverted data In.
        /// </summary>
        public static string StrAddInvertedDataIn {
            get {
                return ResourceManager.GetString("StrAddInvertedDataIn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Jump.
        /// </summary>
        public static string StrAddJump {
            get {
                return ResourceManager.GetString("StrAddJump", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Line.
        /// </summary>
        public static string StrAddLine {
            get {
                return ResourceManager.GetString("StrAddLine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Network.
        /// </summary>
        public static string StrAddNetwork {
            get {
                return ResourceManager.GetString("StrAddNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add new network (below).
        /// </summary>
        public static string StrAddNetwork_Below_ {
            get {
                return ResourceManager.GetString("StrAddNetwork_Below_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add return.
        /// </summary>
        public static string StrAddReturn {
            get {
                return ResourceManager.GetString("StrAddReturn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Row.
        /// </summary>
        public static string StrAddRow {
            get {
                return ResourceManager.GetString("StrAddRow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add row (below).
        /// </summary>
        public static string StrAddRow_Below_ {
            get {
                return ResourceManager.GetString("StrAddRow_Below_", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add ST Code.
        /// </summary>
        public static string StrAddSTCode {
            get {
                return ResourceManager.GetString("StrAddSTCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Paste.
        /// </summary>
        public static string StrPaste {
            get {
                return ResourceManager.GetString("StrPaste", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set start of the branch.
        /// </summary>
        public static string StrSetStartBranch {
            get {
                return ResourceManager.GetString("StrSetStartBranch", resourceCulture);
            }
        }
    }
}
