// Stand-in of the device: Android.Icu.Text.CaseMap (the app only imports its static members; none is used).
namespace Android.Icu.Text
{
    public abstract class CaseMap : Java.Lang.Object
    {
        internal CaseMap()
        {
        }
    }
}
