namespace Component.BibleSearch.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Component.BibleSearch.Properties.Resources", typeof(Resources).Assembly);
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
        
        public static string BibleSearchControlTabName {
            get {
                return ResourceManager.GetString("BibleSearchControlTabName", resourceCulture);
            }
        }
        
        public static global::System.Drawing.Bitmap Find16 {
            get {
                object obj = ResourceManager.GetObject("Find16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static global::System.Drawing.Bitmap Find32 {
            get {
                object obj = ResourceManager.GetObject("Find32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string FoundResultsInfoText {
            get {
                return ResourceManager.GetString("FoundResultsInfoText", resourceCulture);
            }
        }
        
        public static string ModuleAuthor {
            get {
                return ResourceManager.GetString("ModuleAuthor", resourceCulture);
            }
        }
        
        public static string ModuleDescription {
            get {
                return ResourceManager.GetString("ModuleDescription", resourceCulture);
            }
        }
        
        public static string ModuleName {
            get {
                return ResourceManager.GetString("ModuleName", resourceCulture);
            }
        }
        
        public static string NoSearchResultsInfoText {
            get {
                return ResourceManager.GetString("NoSearchResultsInfoText", resourceCulture);
            }
        }
        
        public static string SearchControlCaseSensitivityHeader {
            get {
                return ResourceManager.GetString("SearchControlCaseSensitivityHeader", resourceCulture);
            }
        }
        
        public static string SearchControlFindHeader {
            get {
                return ResourceManager.GetString("SearchControlFindHeader", resourceCulture);
            }
        }
        
        public static string SearchControlFromHeader {
            get {
                return ResourceManager.GetString("SearchControlFromHeader", resourceCulture);
            }
        }
        
        public static string SearchControlToHeader {
            get {
                return ResourceManager.GetString("SearchControlToHeader", resourceCulture);
            }
        }
        
        public static string SearchControlTranslationHeader {
            get {
                return ResourceManager.GetString("SearchControlTranslationHeader", resourceCulture);
            }
        }
    }
}
