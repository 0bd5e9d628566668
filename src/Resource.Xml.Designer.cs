namespace SpeedCam {
    
    
    public partial class Resource {
        
        public partial class Styleable {
            
            private Styleable() {
            }
        }
        
        [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "12.3.0.26")]
        public partial class Xml {
            
            // aapt resource value: 0x7f0f0000
            public const int image_share_filepaths = 2131951616;
            
            // aapt resource value: 0x7f0f0001
            public const int xamarin_essentials_fileprovider_file_paths = 2131951617;
            
            static Xml() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Xml() {
            }
        }
    }
}
