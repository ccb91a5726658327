using Android.App;
using Android.Support.V7.App;

namespace prilerel.Activities
{
    [Activity(Label = "home_activity", Theme = "@style/Theme.DesignDemo")]
    public class home_activity : AppCompatActivity
    {
    }
}
