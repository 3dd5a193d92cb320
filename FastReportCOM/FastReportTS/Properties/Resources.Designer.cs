namespace FastReportCOM.Properties {
    /// <summary>
    ///   Egy strongly-typed erőforrási osztály lokalizált karakterláncok keresésére stb.
    /// </summary>
    // Ez az osztály automatikusan generálva lett a StronglyTypedResourceBuilder
    // osztályt használva a ResGen vagy a Visual Studio által.
    // A nevek hozzáadásához vagy távolításához szerkesztheti a .ResX fájlt, majd futtassa újból a ResGent
    // a Visual Studio nélkül, vagy hozzon létre újból VS-projektet.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Visszaadja a gyorsítótárazott ResourceManager példányt, amit ez az osztály használ.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FastReportCOM.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Minden erőforrás-keresés hozzárendelése az aktuális szálhoz használva
        ///   a CurrentUICulture tulajdonságot ehhez az aktuális szálhoz.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }
}
