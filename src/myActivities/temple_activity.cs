using Android.App;
using Android.Support.V7.App;

namespace prilerel.myActivities
{
    [Activity(Label = "temple_activity", Theme = "@style/Theme.DesignDemo")]
    public class temple_activity : AppCompatActivity
    {
    }
}
