/*
 * Ends the whole process with status 1 after logging the stack trace of any exception that no
 * thread catches.
 */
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
    /// The app's Application. OnCreate registers it as the default handler of uncaught exceptions.
    /// </summary>
    [Application]
    public class myapplication : Application, Thread.IUncaughtExceptionHandler
    {
        /// <summary>
        /// Xamarin.Android needs this handle constructor to create the Application from Java.
        /// </summary>
        public myapplication(System.IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }
        public override void OnCreate()
        {
            base.OnCreate();
            Thread.DefaultUncaughtExceptionHandler = this;
        }
        /// <summary>
        /// Exit status 1 ends the whole process, not only the failing thread.
        /// </summary>
        public void UncaughtException(Thread thread, Throwable ex)
        {
            ex.PrintStackTrace();
            JavaSystem.Exit(1);
        }
    }
}
