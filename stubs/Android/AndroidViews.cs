// Stand-in for the Android host (not the real API): Android.Views members 001 calls.
using Android.Content;

namespace Android.Views
{
    public enum LayerType
    {
        None = 0,
        Software = 1,
        Hardware = 2,
    }

    [Flags]
    public enum SoftInput
    {
        AdjustResize = 0x10,
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public bool Focusable { get; set; }

        public bool FocusableInTouchMode { get; set; }

        public virtual bool IsFocused => false;

        public bool KeepScreenOn { get; set; }

        public float TranslationZ { get; set; }

        public ViewStates Visibility { get; set; }

        internal int Id { get; set; }

        internal ViewGroup Parent { get; set; }

        internal LayerType LayerType { get; private set; }

        public void SetLayerType(LayerType layerType, Android.Graphics.Paint paint) => LayerType = layerType;

        /// <summary>Moves the view to the end of its parent's children, on top of its siblings.</summary>
        public void BringToFront() => Parent?.MoveToFront(this);

        internal virtual View FindById(int id) => Id == id ? this : null;
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context)
            : base(context)
        {
        }

        public void AddView(View child)
        {
            children.Add(child);
            child.Parent = this;
        }

        internal void MoveToFront(View child)
        {
            if (children.Remove(child))
            {
                children.Add(child);
            }
        }

        internal override View FindById(int id)
        {
            if (Id == id)
            {
                return this;
            }

            foreach (View child in children)
            {
                View found = child.FindById(id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}
