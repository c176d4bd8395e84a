namespace RALROZA.AndroidReader
{
    /// <summary>
    /// The app's resource ids (what the Android build generates from Resources/): the layout and view ids that
    /// MainActivity uses. Values follow the build's 0x7fTTNNNN form (TT the resource type).
    /// </summary>
    public partial class Resource
    {
        public partial class Id
        {
            public const int mainLayoutRoot = 0x7f080000;
            public const int videoViewMedia = 0x7f080001;
            public const int webViewMain = 0x7f080002;
            public const int webViewMedia = 0x7f080003;
        }

        public partial class Layout
        {
            public const int main_activity = 0x7f0b0000;
        }

        public partial class Xml
        {
            public const int file_paths = 0x7f110000;
        }
    }
}
