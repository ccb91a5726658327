using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace prilerel
{
    /// <summary>
    /// To take effect, this handler must be registered on a thread, and the class must be the app's
    /// Application.
    /// </summary>
    public class myapplication : Application, Thread.IUncaughtExceptionHandler
    {
        public override void OnCreate()
        {
            base.OnCreate();
        }
        /// <summary>
        /// Prints the stack trace and then ends the process with status 1.
        /// </summary>
        public void UncaughtException(Thread thread, Throwable ex)
        {
            ex.PrintStackTrace();
            JavaSystem.Exit(1);
        }
    }
}
