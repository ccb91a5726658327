/*
 * A dialog version of the post composer that publishes for a page whose id arrives in the
 * fragment's Arguments. It follows the same flow as publication_fragment. A picture chosen with
 * the picker sets image_path, and publish logs in again for a cookie, saves it on the user and
 * uploads the text and picture on a pool thread, then updates the UI on the activity's thread. A
 * post that succeeds dismisses the dialog, and every dismissal raises DialogClosed for the host.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using prilerel.repository;
using Newtonsoft.Json;
using TextPubFragment = Android.Support.V4.App.FragmentTransaction;

namespace prilerel.fragments
{
    public class publication_fragment_dialog : DialogFragment
    {
        const int _imagePickerRequestCode = 1000;

        EditText title_pub, desc_pub;
        LinearLayout image_layout, timingPub_layout, photoPub_layout;
        LinearLayout check_layout;
        string image_path;

        ImageView image_pub;
        Button publier;

        /// <summary>
        /// Id the post is uploaded under, read from Arguments in OnCreate.
        /// </summary>
        string page_id;
        ProgressBar progress;
        Android.Net.Uri uri;

        protected OnImageResultHandler _imagePickerCallback;


        /// <summary>
        /// Raised from OnDismiss with the text "published" as its argument.
        /// </summary>
        public event EventHandler<string> DialogClosed;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Requires Arguments, which the one-argument constructor sets and Android restores
            // when it re-creates the dialog.
            page_id = Arguments.GetString("page_id");
        }


        /// <summary>
        /// Android re-creates fragments with the parameterless constructor and gives them back their
        /// Arguments, so the page id is kept there.
        /// </summary>
        public publication_fragment_dialog() { }

        /// <summary>
        /// Stores the page id in a new Arguments bundle, which OnCreate reads back.
        /// </summary>
        public publication_fragment_dialog(string page_id)
        {
            Arguments = new Bundle();
            Arguments.PutString("page_id", page_id);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            View v = inflater.Inflate(Resource.Layout.publication_fragment_dialog, container, false);

            desc_pub = v.FindViewById<EditText>(Resource.Id.desc_pub);
            title_pub = v.FindViewById<EditText>(Resource.Id.title_pub);

            // The dialog takes text only, so the title field stays hidden.
            title_pub.Visibility = ViewStates.Gone;
            progress = v.FindViewById<ProgressBar>(Resource.Id.publication_progress);
            // Requested while the view is built, because a window feature must be requested before
            // the dialog's content is set.
            Dialog.Window.RequestFeature(WindowFeatures.NoTitle);

            photoPub_layout = v.FindViewById<LinearLayout>(Resource.Id.image_inputs);
            photoPub_layout.Clickable = true;
            image_pub = v.FindViewById<ImageView>(Resource.Id.image_pub);

            publier = v.FindViewById<Button>(Resource.Id.publier);

            desc_pub.Hint = "Dite quelque chose...";

            publier.Click += (sender, e) =>
            {
                publish();
            };

            photoPub_layout.Click += (a, b) =>
            {
                GetImage((c, p) =>
                {

                });
            };

            return v;
        }





        /// <summary>
        /// Unlike publication_fragment, no preview is set here. The resolved path goes into both
        /// image_path and imagePath.
        /// </summary>
        public override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == _imagePickerRequestCode)
            {
                if (resultCode == Result.Ok)
                {
                    string imagePath = null;
                    Android.Net.Uri selectedImage = data.Data;
                    try
                    {
                        image_path = this.GetPathToImage(selectedImage);
                        imagePath = image_path;
                        Toast.MakeText(Activity, image_path, ToastLength.Long).Show();

                    }
                    catch (Exception e)
                    {
                        Toast.MakeText(Activity, e.Message, ToastLength.Long).Show();
                    }
                    // The callback learns whether a path was found; the path also stays in
                    // image_path for publish.
                    _imagePickerCallback.Invoke(imagePath != null, imagePath);
                }
            }

        }

        /// <summary>
        /// The same two-step lookup as in publication_fragment: the text after the last colon in
        /// column 0 of the picked row is the media id, and its Data column comes from the external
        /// images store.
        /// </summary>
        private string GetPathToImage(Android.Net.Uri uri)
        {
            string path = "";
            using (var cursor = ((Context)Activity).ContentResolver.Query(uri, null, null, null, null))
            {
                cursor.MoveToFirst();
                string document_id = cursor.GetString(0);
                path = document_id.Substring(document_id.LastIndexOf(":") + 1);
            }
            string image = null;
            string selection = MediaStore.Images.Media.InterfaceConsts.Id + " =? ";

            using (var cursor = ((Context)Activity).ContentResolver.Query(MediaStore.Images.Media.ExternalContentUri, null, selection, new string[] { path }, null))
            {
                if (cursor == null) return image;
                int dataIndex = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
                cursor.MoveToFirst();
                image = cursor.GetString(dataIndex);
            }
            return image;
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            // A re-created dialog has no listener. It reports "published" even when the user closed
            // the dialog without publishing.
            DialogClosed?.Invoke(this, "published");
        }






        /// <summary>
        /// Runs only when the description has text; an empty description does nothing and shows no
        /// message.
        /// </summary>
        private void publish()
        {

            if (desc_pub.Text.Length > 0)
            {



                user u = new storage().getUser();
                var old_cokie = (u.cooki ?? "").Split(',')[0];
                var login_url = repository.DownloadData.server + "request.php?t=login";
                var requeststring = "login_id=" + System.Uri.EscapeDataString(u.email ?? "") + "&login_password=" + System.Uri.EscapeDataString(u.password ?? "");
                // Spinner on and button hidden until the UI step below restores both on every
                // outcome.
                progress.Visibility = ViewStates.Visible;
                publier.Visibility = ViewStates.Gone;
                // The activity is kept here, as the dialog loses it once the user dismisses it.
                var act = Activity;

                ThreadPool.QueueUserWorkItem(v =>
                {
                    string response;
                    try
                    {
                        // A new fragment instance is created only to reuse get_cookies, which uses
                        // no fragment state. A failed login gives "", and the old cookie is kept.
                        var cookie = new publication_fragment().get_cookies(requeststring, login_url);
                        if (cookie == "") cookie = old_cokie;

                        u.cooki = cookie;


                        new storage().update_user(u);

                        // Uploads under page_id instead of the user's id, with the picture path
                        // current at this point.
                        response = new DownloadData().uploadPost(page_id, desc_pub.Text, image_path, cookie);
                    }
                    catch (Exception e)
                    {
                        response = e.Message;
                    }
                    Log.Debug("postUpload", response);
                    act.RunOnUiThread(() =>
                    {
                        try
                        {
                            // Only a post made clears the text and closes the dialog, which also
                            // raises DialogClosed; after a failure the text stays to send again.
                            var res = JsonConvert.DeserializeObject<DownloadData.result>(response);
                            if (res.status == "200")
                            {
                                Toast.MakeText(act, "Publié", ToastLength.Long).Show();
                                desc_pub.Text = "";
                                Dismiss();
                            }
                            else Toast.MakeText(act, "echec de publication", ToastLength.Long).Show();
                            publier.Visibility = ViewStates.Visible;
                            progress.Visibility = ViewStates.Gone;
                        }
                        catch (Exception e)
                        {
                            Toast.MakeText(act, "echec de publication", ToastLength.Long).Show();
                            publier.Visibility = ViewStates.Visible;
                            progress.Visibility = ViewStates.Gone;
                        }
                    });

                });
            }
        }
        /// <summary>
        /// Stores the callback and opens the picker; a null callback throws before the picker
        /// opens.
        /// </summary>
        public void GetImage(OnImageResultHandler callback)
        {
            if (callback == null)
            {
                throw new ArgumentException("OnImageResultHandler callback cannot be null.");
            }
            _imagePickerCallback = callback;
            InitializeMediaPicker();
        }

        /// <summary>
        /// this.StartActivityForResult sends the result to this dialog's OnActivityResult under
        /// _imagePickerRequestCode.
        /// </summary>
        public void InitializeMediaPicker()
        {
            Intent imageIntent = new Android.Content.Intent(Android.Content.Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
            imageIntent.SetType("image/*");
            imageIntent.SetAction(Android.Content.Intent.ActionGetContent);
            this.StartActivityForResult(Intent.CreateChooser(imageIntent, "Select Picture"), _imagePickerRequestCode);
        }

       

        /// <summary>
        /// Shape of the GetImage callback: whether a path was found, and the path.
        /// </summary>
        public delegate void OnImageResultHandler(bool success, string imagePath);
    }
}
