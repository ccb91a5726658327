/*
 * Declares an empty internal class with no members.
 */
using Android.App;
using Android.Content;

namespace prilerel
{
    class helper
    {
    }
}
