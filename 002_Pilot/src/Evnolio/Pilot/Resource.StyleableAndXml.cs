/*
 * Resource ID constants for XML resources, as produced by aapt. The static constructor asks the
 * Android runtime to update the ID values before the first use, and the private constructors stop
 * anyone from making instances.
 */
namespace Pilot {
    public partial class Resource {
        public partial class Styleable {
            private Styleable() {
            }
        }

        public class Xml {
            // aapt resource value: 0x7f140000
            public const int image_share_filepaths = 2132017152;

            // aapt resource value: 0x7f140001
            public const int xamarin_essentials_fileprovider_file_paths = 2132017153;

            static Xml() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            private Xml() {
            }
        }
    }
}
