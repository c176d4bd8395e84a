// Stand-in for the Android host (not the real API): Android.Text and Android.Text.Method members 001 calls.
namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 0x1,
        TextVariationPassword = 0x80,
    }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod
    {
    }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }
}
