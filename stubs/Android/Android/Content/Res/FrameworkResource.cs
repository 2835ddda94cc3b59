// Stand-in of the device: Android.Resource, the framework's own resources (list item layouts, colours, ids) the app names.
namespace Android
{
    public sealed partial class Resource
    {
        private Resource()
        {
        }

        /// <summary>
        /// Only a few of Android's framework layouts, colours and ids are defined here.
        /// </summary>
        public sealed class Layout
        {
            private Layout() { }
            public const int SimpleListItem1 = 0x01090003;
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
        }

        public sealed class Color
        {
            private Color() { }
            public const int DarkerGray = 0x01060000;
            public const int HoloRedLight = 0x01060016;
            public const int Transparent = 0x0106000d;
            public const int White = 0x01060001;
            public const int Black = 0x0106000c;
        }

        public sealed class Id
        {
            private Id() { }
            public const int Home = 0x0102002c;
            public const int Text1 = 0x01020014;
            public const int Button1 = 0x01020019;
            public const int Button2 = 0x0102001a;
            public const int Message = 0x0102000b;
            public const int Title = 0x01020016;
            public const int Content = 0x01020002;
        }
    }
}
