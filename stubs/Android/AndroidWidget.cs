// Stand-in for the Android host (not the real API): Android.Widget members 001 calls.
using Android.Content;
using Android.StandIn;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public class TextView : View
    {
        public TextView(Context context)
            : base(context)
        {
        }

        public string Text { get; set; } = string.Empty;

        public string Hint { get; set; }

        public Android.Text.InputTypes InputType { get; set; }

        public float LetterSpacing { get; set; }

        public Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }

        public void SetSingleLine(bool singleLine)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context)
            : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context)
            : base(context)
        {
        }

        public Orientation Orientation { get; set; }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context)
            : base(context)
        {
        }
    }

    public class MediaController : ViewGroup
    {
        protected MediaController(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(null)
        {
        }

        public MediaController(Context context)
            : base(context)
        {
        }

        public MediaController(Context context, Android.Util.IAttributeSet attrs)
            : base(context)
        {
        }

        public MediaController(Context context, bool useFastForward)
            : base(context)
        {
        }

        internal View Anchor { get; private set; }

        public void SetAnchorView(View view) => Anchor = view;

        public virtual void Show(int timeout)
        {
        }
    }

    /// <summary>No screen here: the video it is told to play goes to the host as a notice.</summary>
    public class VideoView : View
    {
        private string path;

        public VideoView(Context context)
            : base(context)
        {
        }

        internal MediaController MediaController { get; private set; }

        public void SetMediaController(MediaController controller) => MediaController = controller;

        public void SetVideoPath(string path) => this.path = path;

        public void Start() => Device.Tell($"video starts: {path}");
    }
}
