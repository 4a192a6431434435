// Xamarin.Android's R for the ids that the code names (aapt's ids for the files under Resources/).
namespace BrareVia.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int icon = 2130837504;
            public const int notification_template_icon_bg = 2130837505;
        }

        public partial class Layout
        {
            public const int Tabbar = 2130903040;
            public const int Toolbar = 2130903041;
        }

        public partial class Raw
        {
            public const int brarevia_high_notify = 2130968576;
            public const int brarevia_low_notify = 2130968577;
            public const int brarevia_med_notify = 2130968578;
        }
    }
}
