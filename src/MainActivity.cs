/*
 * Acts as the launch screen: each time it resumes, a background task reads the stored user from
 * the local database and opens the home activity when one exists, otherwise the login activity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Support.V7.App;
using Android.Net;
using Android.Support.Design.Widget;
using Android.Graphics;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Support.V4.App;
using Android.Media;
using System.Threading.Tasks;

namespace prilerel
{
    /// <summary>
    /// NoHistory keeps this activity out of the back stack once another activity starts over it.
    /// </summary>
    [Activity(Label = "Prilerel", MainLauncher = true, Icon = "@drawable/ic_launcher",Theme ="@style/MyTheme.Splash",NoHistory =true)]
    public class MainActivity : AppCompatActivity
    {
        user u;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
        }
        /// <summary>
        /// Left empty without calling base, so the back button does nothing on this screen.
        /// </summary>
        public override void OnBackPressed()
        {
        }
        protected override void OnResume()
        {
            base.OnResume();
            // The database read runs on a task, so OnResume returns without waiting for it.
            Task t = new Task(() =>
              {
                  u = new storage().getUser();
                  if (u != null)
                  {
                      StartActivity(typeof(Activities.home_activity));
                  }
                  else
                  {
                      StartActivity(typeof(myActivities.login_activity));
                  }
              });
            t.Start();
        }
    }
}
