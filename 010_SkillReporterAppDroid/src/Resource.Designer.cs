#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("SkillReporter.App.Droid.Resource", IsApplication=true)]

namespace SkillReporter.App.Droid {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
    public partial class Resource {
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
        
        public partial class Color {
            
            public const int spinnerSelectedItem = 2131034112;
            
            static Color() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Color() {
            }
        }
        
        public partial class Drawable {
            
            public const int common_darkgrey_activeline_rounded = 2131165184;
            
            public const int slider_thumb_grey = 2131165185;
            
            public const int slider_thumb_orange = 2131165186;
            
            static Drawable() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Drawable() {
            }
        }
        
        public partial class Id {
            
            public const int selectedBg = 2131296256;
            
            public const int spinnerNotification = 2131296257;
            
            public const int spinnerSvgLeft = 2131296258;
            
            public const int spinnerSvgRight = 2131296259;
            
            public const int spinnerTitle = 2131296260;
            
            static Id() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Id() {
            }
        }
        
        public partial class Layout {
            
            public const int item_spinner = 2131492864;
            
            static Layout() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Layout() {
            }
        }
        
        public partial class Style {
            
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
        
        public partial class Styleable {
            
            private Styleable() {
            }
        }
        
        public partial class Xml {
            public const int image_share_filepaths = 2131886080;
            
            public const int standalone_badge = 2131886081;
            
            public const int standalone_badge_gravity_bottom_end = 2131886082;
            
            public const int standalone_badge_gravity_bottom_start = 2131886083;
            
            public const int standalone_badge_gravity_top_start = 2131886084;
            
            public const int standalone_badge_offset = 2131886085;
            
            public const int xamarin_essentials_fileprovider_file_paths = 2131886086;
            
            static Xml() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Xml() {
            }
        }
    }
}
#pragma warning restore 1591
