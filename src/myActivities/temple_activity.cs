/*
 * Shows the user's pages by adding a mytemples fragment to temple_container when created.
 * home_activity opens it from its pages button.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using prilerel.fragments;

namespace prilerel.myActivities
{
    /// <summary>
    /// My pages: hosts the mytemples fragment in its one container.
    /// </summary>
    [Activity(Label = "temple_activity", Theme = "@style/Theme.DesignDemo")]
    public class temple_activity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.temple_layout);
            SupportFragmentManager.BeginTransaction().Add(Resource.Id.temple_container, new mytemples()).Commit();
        }
    }
}
