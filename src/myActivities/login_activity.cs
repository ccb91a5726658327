/*
 * Signs the user in. Both fields must be filled. They are posted URL-encoded to the login endpoint
 * through publication_fragment.get_cookies on a worker thread, and a non-empty cookie is then used
 * to fetch the user. On success the user is stored with the password and cookie, home opens, and
 * this activity finishes so Back does not return to it. On any failure the button comes back with
 * a toast.
 */
using System;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using prilerel.Activities;
using prilerel.fragments;
using prilerel.repository;

namespace prilerel.myActivities
{
    /// <summary>
    /// Sign-in: logs in with e-mail and password as the publish screens do, fetches the user with
    /// the session cookie, stores it with its password and cookie, then opens home.
    /// </summary>
    [Activity(Label = "login_activity", Theme = "@style/Theme.DesignDemo")]
    public class login_activity : AppCompatActivity
    {
        EditText email, password;
        Button login;
        ProgressBar progress;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.login_layout);
            email = FindViewById<EditText>(Resource.Id.login_email);
            password = FindViewById<EditText>(Resource.Id.login_password);
            login = FindViewById<Button>(Resource.Id.login_button);
            progress = FindViewById<ProgressBar>(Resource.Id.login_progress);
            login.Click += Login_Click;
        }

        private void Login_Click(object sender, EventArgs e)
        {
            var mail = email.Text;
            var pass = password.Text;
            // Only exactly empty strings are rejected; fields of spaces are sent.
            if (mail == "" || pass == "")
            {
                Toast.MakeText(this, "remplissez l e-mail et le mot de passe", ToastLength.Long).Show();
                return;
            }
            var login_url = DownloadData.server + "request.php?t=login";
            // Escaping keeps characters such as & or = in the e-mail or password from splitting
            // the form fields.
            var requeststring = "login_id=" + System.Uri.EscapeDataString(mail) + "&login_password=" + System.Uri.EscapeDataString(pass);
            // The button is hidden while the request runs, so it cannot start a second login.
            progress.Visibility = ViewStates.Visible;
            login.Visibility = ViewStates.Gone;
            ThreadPool.QueueUserWorkItem(v =>
            {
                var cookie = new publication_fragment().get_cookies(requeststring, login_url);
                // An empty cookie means the login was refused. get_user gives null when the server
                // refuses the cookie or the request fails, so every failure reaches the same
                // message.
                user u = cookie == "" ? null : new DownloadData().get_user(cookie);
                if (u != null)
                {
                    u.password = pass;
                    u.cooki = cookie;
                    // Stored before home opens, because home reads the user from storage in its
                    // OnCreate.
                    new storage().insertUser(u);
                }
                RunOnUiThread(() =>
                {
                    progress.Visibility = ViewStates.Gone;
                    login.Visibility = ViewStates.Visible;
                    if (u == null)
                    {
                        Toast.MakeText(this, "e-mail ou mot de passe incorrect", ToastLength.Long).Show();
                        return;
                    }
                    StartActivity(typeof(home_activity));
                    Finish();
                });
            });
        }
    }
}
