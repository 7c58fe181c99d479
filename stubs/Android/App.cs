// Stand-in for Xamarin's Android.App: only the members the library and the app call.
using Android.Content;

namespace Android.Content
{
    public class ContextWrapper : Context { }
}

namespace Android.App
{
    public class Activity : ContextWrapper
    {
    }
}
