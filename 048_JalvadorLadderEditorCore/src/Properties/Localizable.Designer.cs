namespace Jalvador.LadderEditorCore.Properties
{
    using System.Reflection;
    
    
    /// <summary>
    ///   Classe de ressource fortement typée permettant de rechercher des chaînes localisées, etc.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Localizable {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Localizable() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Jalvador.LadderEditorCore.Properties.Localizable", typeof(Localizable).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string Str_TODOAddYourSTInstructionsHere_ {
            get {
                return ResourceManager.GetString("Str_TODOAddYourSTInstructionsHere_", resourceCulture);
            }
        }
        
        public static string StrAddNetwork {
            get {
                return ResourceManager.GetString("StrAddNetwork", resourceCulture);
            }
        }
        
        public static string StrAddPragma {
            get {
                return ResourceManager.GetString("StrAddPragma", resourceCulture);
            }
        }
        
        public static string StrDeleteNetwork {
            get {
                return ResourceManager.GetString("StrDeleteNetwork", resourceCulture);
            }
        }
        
        public static string StrDoubleClickToSetAComment {
            get {
                return ResourceManager.GetString("StrDoubleClickToSetAComment", resourceCulture);
            }
        }
        
        public static string StrNagativeTransitionSensingClosed {
            get {
                return ResourceManager.GetString("StrNagativeTransitionSensingClosed", resourceCulture);
            }
        }
        
        public static string StrNagativeTransitionSensingOpen {
            get {
                return ResourceManager.GetString("StrNagativeTransitionSensingOpen", resourceCulture);
            }
        }
        
        public static string StrNegatedCoil {
            get {
                return ResourceManager.GetString("StrNegatedCoil", resourceCulture);
            }
        }
        
        public static string StrNegativeTransitionSensingCoil {
            get {
                return ResourceManager.GetString("StrNegativeTransitionSensingCoil", resourceCulture);
            }
        }
        
        public static string StrNormallyClosed {
            get {
                return ResourceManager.GetString("StrNormallyClosed", resourceCulture);
            }
        }
        
        public static string StrNormallyOpen {
            get {
                return ResourceManager.GetString("StrNormallyOpen", resourceCulture);
            }
        }
        
        public static string StrOutpoutCoil {
            get {
                return ResourceManager.GetString("StrOutpoutCoil", resourceCulture);
            }
        }
        
        public static string StrPositiveTransitionSensingClosed {
            get {
                return ResourceManager.GetString("StrPositiveTransitionSensingClosed", resourceCulture);
            }
        }
        
        public static string StrPositiveTransitionSensingCoil {
            get {
                return ResourceManager.GetString("StrPositiveTransitionSensingCoil", resourceCulture);
            }
        }
        
        public static string StrPositiveTransitionSensingOpen {
            get {
                return ResourceManager.GetString("StrPositiveTransitionSensingOpen", resourceCulture);
            }
        }

        public static string StrReplace {
            get {
                return ResourceManager.GetString("StrReplace", resourceCulture);
            }
        }

        public static string StrResetCoil {
            get {
                return ResourceManager.GetString("StrResetCoil", resourceCulture);
            }
        }
        
        public static string StrSetCoil {
            get {
                return ResourceManager.GetString("StrSetCoil", resourceCulture);
            }
        }
        
        public static string StrSetComment {
            get {
                return ResourceManager.GetString("StrSetComment", resourceCulture);
            }
        }
        
        public static string StrSetPragma {
            get {
                return ResourceManager.GetString("StrSetPragma", resourceCulture);
            }
        }
        
        public static string StrShowOnlyFirstLineOfComments {
            get {
                return ResourceManager.GetString("StrShowOnlyFirstLineOfComments", resourceCulture);
            }
        }
    }
}
