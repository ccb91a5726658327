/*
 * Declares an empty public class with no members.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace prilerel
{
    public class temples
    {
    }
}
