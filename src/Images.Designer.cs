namespace InternaModule {
    /// <summary>
    ///   Klasa zasobu wyrzucania zasobu z kodem ustrukturyzowanym itp.
    ///   Wygenerowano klasę przy użyciu narzędzia StronglyTypedResourceBuilder 
    ///   klasa za pośrednictwem narzędzia takiego jak ResGen lub Visual Studio.
    ///   Aby dodać składnik lub usunąć składnik, edytuj plik ResX i ponownie uruchom polecenie ResGen
    ///   z opcją /str albo ponownie utwórz projekt Visual Studio.
    /// </summary>
    // Ta klasa została automatycznie wygenerowana dzięki narzędziu StronglyTypedResourceBuilder
    // klasa za pośrednictwem narzędzia takiego jak ResGen lub Visual Studio.
    // Aby dodać składnik lub usunąć składnik, edytuj plik ResX i ponownie uruchom polecenie ResGen
    // z opcją /str lub ponownie utwórz projekt VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Images {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Images() {
        }
        
        /// <summary>
        ///   Zwraca buforowane wystąpienie ResourceManager używane przez tę klasę.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("InternaModule.Images", typeof(Images).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Przesłania właściwość CurrentUICulture bieżącego wątku dla wszystkich
        ///   przypadków przeszukiwania zasobu przy użyciu tej silnie typizowanej klasy zasobu.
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
        internal static System.Drawing.Bitmap Interna_16x16 {
            get {
                object obj = ResourceManager.GetObject("Interna_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap interna2 {
            get {
                object obj = ResourceManager.GetObject("interna2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
