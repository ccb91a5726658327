using Android.App;
using Android.Support.V7.App;

namespace prilerel.Activities
{
    [Activity(Label = "profile_activity", Theme = "@style/Theme.DesignDemo")]
    public class profile_activity : AppCompatActivity
    {
    }
}
