#pragma warning disable 1591

namespace DaldeVel.Droid
{
    /// <summary>
    ///  Class containing all compiled resource references
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "12.2.99.54")]
    public partial class Resource {
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }

        public partial class Drawable
        {
            public const int splash_icon = 2131230720;

            static Drawable()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Drawable()
            {
            }
        }

        public partial class Raw
        {
            public const int bmoto = 2131689472;

            static Raw()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Raw()
            {
            }
        }

		public partial class Style {
			
			static Style() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}

        public partial class Styleable
        {
            private Styleable()
            {
            }
        }

        public class Xml
        {
            public const int file_paths = 2131886080;
            public const int image_share_filepaths = 2131886081;
            public const int network_security_config = 2131886082;
            public const int standalone_badge = 2131886083;
            public const int standalone_badge_gravity_bottom_end = 2131886084;
            public const int standalone_badge_gravity_bottom_start = 2131886085;
            public const int standalone_badge_gravity_top_start = 2131886086;
            public const int standalone_badge_offset = 2131886087;
            public const int xamarin_essentials_fileprovider_file_paths = 2131886088;

            static Xml()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Xml()
            {
            }
        }
    }
}
#pragma warning restore 1591
