using Android.App;
using Android.Support.V7.App;

namespace prilerel.myActivities
{
    [Activity(Label = "login_activity", Theme = "@style/Theme.DesignDemo")]
    public class login_activity : AppCompatActivity
    {
    }
}
