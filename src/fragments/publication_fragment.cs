/*
 * Lets the user write a text post with an optional picture and upload it to the server. Three
 * radio buttons switch the form between modes through check, which sets the checked states, hints
 * and visible inputs; the history and adds buttons start hidden and publication mode is selected
 * at start. Picking a picture opens a chooser, and OnActivityResult turns the returned URI into a
 * file path kept in image_path. publish then logs in again with the stored credentials to get a
 * cookie through get_cookies, saves it on the user, and uploads the description and image_path on
 * a pool thread, reporting the outcome on the UI thread.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Provider;
using Android.Support.V4.Content;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using prilerel.repository;
using Newtonsoft.Json;
using SupportFragment = Android.Support.V4.App.Fragment;

namespace prilerel.fragments
{
    public class publication_fragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Request code given to StartActivityForResult and checked in OnActivityResult to
        /// recognise the picker's reply.
        /// </summary>
        const int _imagePickerRequestCode = 1000;

        //page indicator and radiobuttons
        ViewPager viewpager;
        RadioButton check_hystory, check_publication, check_adds;
        //publication properties
        EditText title_pub, desc_pub;
        LinearLayout image_layout, timingPub_layout, photoPub_layout;
        LinearLayout check_layout;
        /// <summary>
        /// File path of the chosen picture, set in OnActivityResult and sent with the post; null
        /// until a picture is picked, and null again after a post is made.
        /// </summary>
        string image_path;
        ImageView image_pub;

        Button publier;
        ProgressBar progress;
        Android.Net.Uri uri;

        /// <summary>
        /// Set by GetImage and invoked from OnActivityResult when the picker returns Ok.
        /// </summary>
        protected OnImageResultHandler _imagePickerCallback;




        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            View view = inflater.Inflate(Resource.Layout.publication_fragment, container, false);

            check_adds = view.FindViewById<RadioButton>(Resource.Id.check_adds);
            check_hystory = view.FindViewById<RadioButton>(Resource.Id.check_history);
            check_publication = view.FindViewById<RadioButton>(Resource.Id.check_publication);

            title_pub = view.FindViewById<EditText>(Resource.Id.title_pub);
            desc_pub = view.FindViewById<EditText>(Resource.Id.desc_pub);
            image_layout = view.FindViewById<LinearLayout>(Resource.Id.image_inputs);
            timingPub_layout = view.FindViewById<LinearLayout>(Resource.Id.timingPub_layout);


            //properties for adds views
            check_adds.Visibility = ViewStates.Gone;

            // Hidden like check_adds, so the user cannot choose the history mode from the screen.
            check_hystory.Visibility = ViewStates.Gone;


            // The handlers are attached before check("publication") below, so the Checked changes
            // made in that call raise them too. Android raises no event when Checked is set to the
            // value it already has, so the nested calls stop after one level.
            check_adds.CheckedChange += Check_adds_CheckedChange;

            check_hystory.CheckedChange += Check_hystory_CheckedChange;

            check_publication.CheckedChange += Check_publication_CheckedChange;

            // Needs title_pub, desc_pub, image_layout and timingPub_layout, which are all found
            // above this call.
            check("publication");


            progress = view.FindViewById<ProgressBar>(Resource.Id.publication_progress);
            title_pub = view.FindViewById<EditText>(Resource.Id.title_pub);
            desc_pub = view.FindViewById<EditText>(Resource.Id.desc_pub);

            // Refers to the same view as image_layout (both use Resource.Id.image_inputs); a tap
            // on it opens the picker.
            photoPub_layout = view.FindViewById<LinearLayout>(Resource.Id.image_inputs);
            photoPub_layout.Clickable = true;
            image_pub = view.FindViewById<ImageView>(Resource.Id.image_pub);

            publier = view.FindViewById<Button>(Resource.Id.publier);

            check_layout = view.FindViewById<LinearLayout>(Resource.Id.publication_check);
            // Hides the container of the mode buttons.
            check_layout.Visibility = ViewStates.Gone;

            // Catches only errors thrown before the worker starts; publish reports worker failures
            // itself.
            publier.Click += (sender, e) =>
            {
                try
                {
                    publish();
                }
                catch (Exception)
                {
                    Toast.MakeText(Activity, "echec de publication", ToastLength.Long).Show();
                }
            };

            photoPub_layout.Click += (a, b) =>
            {
                try
                {
                    // The picked picture reaches publish through image_path, which
                    // OnActivityResult sets, and not through this callback.
                    GetImage((c, p) =>
                    {

                    });
                }
                catch (Exception)
                {
                }
            };


            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
        }


        //PUBLICATION PROCESSING
        private void publish()
        {
            // Posts only in publication mode; in the other modes a tap does nothing.
            bool publiction = check_publication.Checked;
            if (publiction)
            {
                // Because the title is fixed as empty, the check below rejects any post with an
                // empty description, even one that has a picture.
                var title = "";

                var desc = desc_pub.Text;

                if (title == "" && desc == "")
                {
                    Toast.MakeText(Activity, "ecrivez au quelque chose avant de publier", ToastLength.Long).Show();
                    return;
                }


                user u = new storage().getUser();
                // A missing cooki counts as empty; the old cookie is sent when the login gives none.
                var old_cokie = (u.cooki ?? "").Split(',')[0];
                // Login endpoint on the configured server. The credentials are URL-encoded, and a
                // missing email or password is sent as empty.
                var login_url = repository.DownloadData.server + "request.php?t=login";
                var requeststring = "login_id=" + System.Uri.EscapeDataString(u.email ?? "") + "&login_password=" + System.Uri.EscapeDataString(u.password ?? "");
                // The button stays hidden while the request runs, so a second tap cannot start
                // another upload; every outcome below shows it again.
                progress.Visibility = ViewStates.Visible;
                publier.Visibility = ViewStates.Gone;
                // The activity is kept here, as the fragment loses it if the user leaves meanwhile.
                var act = Activity;
                ThreadPool.QueueUserWorkItem(v =>
                    {
                        string response;
                        try
                        {
                            // A failed login returns an empty string; the old cookie is then kept.
                            var cookie = get_cookies(requeststring, login_url);
                            if (cookie == "") cookie = old_cokie;

                            // The cookie, new or old, is saved on the user so that a later publish
                            // can fall back to it.
                            u.cooki = cookie;

                            new storage().update_user(u);

                            // Uploads under the user's own id, with the description read before
                            // the thread started and the image_path current when this line runs.
                            response = new DownloadData().uploadPost(u.id.ToString(), desc, image_path, cookie);
                        }
                        catch (Exception e)
                        {
                            // The exception text becomes the response. It is not JSON, so the UI
                            // step below reports a failure.
                            response = e.Message;
                        }
                        Log.Debug("postUpload", response);
                        act.RunOnUiThread(() =>
                        {
                            try
                            {
                                // Anything other than JSON with status "200" counts as a failure,
                                // including a reply that cannot be parsed. Only a post made clears
                                // the text and the picture.
                                var res = JsonConvert.DeserializeObject<DownloadData.result>(response);
                                if (res.status == "200")
                                {
                                    Toast.MakeText(act, "Publié", ToastLength.Long).Show();
                                    desc_pub.Text = "";
                                    image_path = null;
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
        /// Posts the form-encoded request_string to url with a new CookieContainer and returns the
        /// first cookie value stored for url. Example: cookies a1 and b2 build "a1,b2," and "a1" is
        /// returned. A WebException gives ""; other exceptions reach the caller.
        /// </summary>
        public string get_cookies(string request_string, string url)
        {

            try
            {
                //Creates cookie container for storing incoming cookies
                CookieContainer cookieContainer = new CookieContainer();

                //Prepairs the url POST for the webserver
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.CookieContainer = cookieContainer;
                // The character count equals the byte count written below, because ASCII encoding
                // gives one byte per character.
                request.ContentLength = request_string.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                // Timeout of 30000 ms, that is 30 seconds.
                request.Timeout = 30000;

                //Prepairs the url POST for the webserver
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(request_string);
                using (var stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);

                //Sends the request and recives new cookies
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // The body is not read, because only the cookies captured by the container are
                // needed.
                response.Close();

                //Iterate over the cookies
                string cookie = "";
                foreach (Cookie c in cookieContainer.GetCookies(new System.Uri(url)))
                {
                    cookie = cookie + c.Value + ",";
                }

                // When no cookie was set, the string is empty, Split gives [""], and "" is
                // returned.
                return cookie.Split(',')[0];
            }
            catch (WebException)
            {
                return "";
            }

        }


        private void publication_send()
        {
            var desc = desc_pub.Text;
        }

      

        /// <summary>
        /// Each handler acts only when its button becomes checked, so the unchecking done inside
        /// check does not call check again.
        /// </summary>
        private void Check_publication_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (e.IsChecked)
            {
                check("publication");
            }
        }

        private void Check_hystory_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (e.IsChecked)
            {
                check("history");
            }
        }

        private void Check_adds_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (e.IsChecked)
            {
                check("adds");
            }
        }

        /// <summary>
        /// Makes var the only checked mode and shows its inputs. History shows the title with story
        /// hints and hides the picture and timing inputs. Publication hides the title and timing
        /// and shows the picture. Adds shows all three. Any other value changes nothing.
        /// </summary>
        public void check(string var)
        {


            if (var == "history")
            {
                check_hystory.Checked = true;
                check_publication.Checked = false;
                check_adds.Checked = false;
                title_pub.Visibility = ViewStates.Visible;
                title_pub.Hint = "Your story title here";
                desc_pub.Hint = "Your story here";
                timingPub_layout.Visibility = ViewStates.Gone;
                image_layout.Visibility = ViewStates.Gone;

            }
            if (var == "publication")
            {
                check_hystory.Checked = false;
                check_publication.Checked = true;
                check_adds.Checked = false;
                title_pub.Visibility = ViewStates.Gone;
                desc_pub.Hint = "Share something with your kingdom";
                timingPub_layout.Visibility = ViewStates.Gone;
                image_layout.Visibility = ViewStates.Visible;
            }
            if (var == "adds")
            {
                check_hystory.Checked = false;
                check_publication.Checked = false;
                check_adds.Checked = true;
                title_pub.Visibility = ViewStates.Visible;
                title_pub.Hint = "Categorie";
                desc_pub.Hint = "description and link";
                timingPub_layout.Visibility = ViewStates.Visible;
                image_layout.Visibility = ViewStates.Visible;
            }

        }


        /// <summary>
        /// Stores the callback and opens the picker; a null callback throws before anything starts.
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

        public void InitializeMediaPicker()
        {
            Intent imageIntent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
            imageIntent.SetType("image/*");
            imageIntent.SetAction(Intent.ActionGetContent);
            StartActivityForResult(Intent.CreateChooser(imageIntent, "Select Picture"), _imagePickerRequestCode);
        }

        /// <summary>
        /// Acts only on the picker's request code with an Ok result, so a cancelled pick leaves
        /// image_path and the preview unchanged.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == _imagePickerRequestCode)
            {
                if (resultCode == (int)Android.App.Result.Ok)
                {
                    string imagePath = null;
                    Android.Net.Uri selectedImage = data.Data;
                    try
                    {

                        // The preview is set from the URI after the path lookup, so if the lookup
                        // throws, the preview and image_path both keep the previous picture.
                        image_path = this.GetPathToImage(selectedImage);
                        image_pub.SetImageURI(selectedImage);
                        Toast.MakeText(Activity,image_path,ToastLength.Long).Show();
                    }
                    catch (Exception e)
                    {
                        Toast.MakeText(Activity, e.Message, ToastLength.Long).Show();
                    }
                    _imagePickerCallback.Invoke(imagePath != null, imagePath);
                }
            }

        }

        /// <summary>
        /// Get the path to an image from a Uri returned from the media gallery
        /// </summary>
        /// <returns>The path to the image.</returns>
        /// <param name="uri">Uri of an image from the media gallery</param>
        private string GetPathToImage(Android.Net.Uri uri)
        {
            // Runs two queries. The first reads column 0 of the picked row and keeps the text
            // after its last colon as a media id. The second finds that id in the external images
            // store and returns its Data column. Example: "image:42" gives id "42"; with no colon,
            // LastIndexOf gives -1 and the whole text is used.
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
                // Returns null when the resolver gives no cursor.
                if (cursor == null) return image;
                int dataIndex = cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Data);
                cursor.MoveToFirst();
                image = cursor.GetString(dataIndex);
            }
            return image;
        }
        /// <summary>
        /// Shape of the GetImage callback: whether a path was found, and the path.
        /// </summary>
        public delegate void OnImageResultHandler(bool success, string imagePath);
        /// <summary>
        /// Data holder for an image given by URL or by integer id, with a description. Each
        /// constructor sets only its own pair of fields.
        /// </summary>
        public class adds
        {
            public string image_url { get; set; }
            public int image_id { get; set; }
            public string imagedesc { get; set; }



            public adds()
            {

            }


            public adds(string url, string description)
            {
                image_url = url;
                imagedesc = description;
            }
            public adds(int imageID, string desc)
            {
                image_id = imageID;
                imagedesc = desc;
            }
        }
    }
}
