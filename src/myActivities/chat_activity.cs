/*
 * Shows one conversation with a contact as a scrolling list of messages, sends text or image
 * messages to the server, and shows messages that arrive by broadcast. OnCreate builds the views
 * and an adapter over the shared chats list. With a stored contact it loads local messages first
 * and then asks the server for older ones; without one it lets the user pick a contact in a search
 * dialog. Sending shows an unsent row at once, then a thread-pool call marks that row sent and
 * stores it when the reply is a numeric id. Picking an image fills image_path through an activity
 * result, which switches the send button to the image branch.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using prilerel.fragments;
using prilerel.repository;
using Java.Net;
using Newtonsoft.Json;
using Square.Picasso;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;



namespace prilerel.myActivities
{
    /// <summary>
    /// Not a launcher entry: the activity is opened by an intent that may carry a contactID extra.
    /// </summary>
    [Activity(Label = "chat_activity", Theme = "@style/Theme.DesignDemo", MainLauncher = false)]
    public class chat_activity : AppCompatActivity
    {
        public chat_adapter adapter;
        /// <summary>
        /// Backing list of the adapter, shared with it by reference. Older messages are inserted at
        /// index 0, while sent and received ones are appended. Every change must be followed by an
        /// adapter Notify call on the UI thread.
        /// </summary>
        public List<chat> chats;
        public EditText message;
        public ImageView send;
        public List<chat> newChats;
        public user u;
        public string customerID;
        public string fssID;
        public string senderID;
        /// <summary>
        /// Picked image path. A length under 5 makes Sendbutton_Click send text only, so resetting
        /// it to empty returns to text mode.
        /// </summary>
        public string image_path;
        public RecyclerView chat_recycle { get; set; }
        private SwipeRefreshLayout refresh;
        /// <summary>
        /// Contact id of the open conversation, kept as a string. It is parsed with int.Parse when
        /// sending and loading, so a non-numeric value throws there.
        /// </summary>
        string contactID;
        ImageView sendbutton, image_message,tobesent;
        TextView title, subtitle, selectcontact;
        broadcast breceiver;
        Android.Net.Uri uri;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // A failure while setting up the toolbar only shows a toast; the rest of OnCreate
            // still runs.
            try
            {
                SetContentView(Resource.Layout.chat_layout);

                Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                SetSupportActionBar(toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(false);
                SupportActionBar.SetDisplayShowTitleEnabled(false);
                SupportActionBar.SetHomeButtonEnabled(false);

            }
            catch (Exception mess)
            {
                Toast.MakeText(this, mess.Message, ToastLength.Long).Show();
            }

            try
            {
                var cancel = FindViewById<ImageView>(Resource.Id.cancel);


                image_message = FindViewById<ImageView>(Resource.Id.image_message);
                image_message.Clickable = true;
                tobesent = FindViewById<ImageView>(Resource.Id.tobesent);
                
                image_message.Click += delegate
                {
                    // The toast shows the image_path field, which OnActivityResult sets before it
                    // invokes this callback, not the callback's own path argument.
                    GetImage((bool b, string p) =>
                    {
                        Toast.MakeText(this, image_path, ToastLength.Long).Show();
                    });
                };
              
                // Starting empty keeps the send button in text mode until a picture is picked.
                image_path = "";

                cancel.Click += delegate
                {
                    Finish();
                };


                // The stored user supplies the id given to the adapter and the author string built
                // for each sent message.
                u = new storage().getUser();
                sendbutton = FindViewById<ImageView>(Resource.Id.sendbutton);
                sendbutton.Clickable = true;
                message = FindViewById<EditText>(Resource.Id.text);
                chat_recycle = FindViewById<RecyclerView>(Resource.Id.chat_layout);
                chats = new List<chat>();

                try
                {
                    // GetStringExtra gives null when the extra is absent. The catch only covers an
                    // exception, which leaves contactID empty.
                    contactID = Intent.GetStringExtra("contactID");
                }
                catch (Exception)
                {
                    contactID = "";
                }


                // The adapter keeps the same chats instance, so later inserts made in this class
                // reach it only through Notify calls.
                adapter = new chat_adapter(chats, u.id, this);
                chat_recycle.SetAdapter(adapter);
                LinearLayoutManager layoutManager = new LinearLayoutManager(this);
                // Stacking from the end keeps the last list item, the newest message, at the
                // bottom of the screen.
                layoutManager.StackFromEnd = true;
                chat_recycle.SetLayoutManager(layoutManager);

                Window.SetSoftInputMode(Android.Views.SoftInput.AdjustResize);
                refresh = FindViewById<SwipeRefreshLayout>(Resource.Id.refresh_layout_news);
                refresh.Refresh += Refresh_Refresh;
                refresh.SetColorSchemeResources(new int[] { Resource.Color.holo_green_dark });
                sendbutton.Click += Sendbutton_Click;
              
                // A null result, for an unknown or empty id, switches the screen to
                // contact-selection mode below.
                contact conversation = new storage().getContact(contactID);

                title = FindViewById<TextView>(Resource.Id.title);
                selectcontact = FindViewById<TextView>(Resource.Id.selectcontact);
                subtitle = FindViewById<TextView>(Resource.Id.subtitle);
                if (conversation != null)
                {
                    title.Text = conversation.name;
                    subtitle.Text = conversation.email;
                    selectcontact.Visibility = Android.Views.ViewStates.Gone;

                    // Local messages load first, so frominternet then takes the lowest local id as
                    // its cursor and asks only for older messages.
                    fromdatabase(contactID);

                    this.frominternet(this.contactID);

                }
                else
                {

                    // With no contact, the title area is replaced by a clickable prompt that opens
                    // the search dialog.
                    title.Visibility = Android.Views.ViewStates.Gone;
                    subtitle.Visibility = Android.Views.ViewStates.Gone;

                    selectcontact.Visibility = Android.Views.ViewStates.Visible;
                    selectcontact.Clickable = true;
                    selectcontact.Click += Selectcontact_Click;

                }

                this.Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                breceiver = new broadcast();
                // OnResume, which follows, registers it.
                breceiver.Received += Breceiver_Received;

            }
            catch (Exception mess)
            {
                Toast.MakeText(this, mess.Message, ToastLength.Long).Show();
            }


        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, Android.Runtime.RaiseThrowableEventArgs e)
        {
        }


        /// <summary>
        /// Deserialization runs on a background task. Only the list change and the adapter
        /// notification go back to the UI thread.
        /// </summary>
        private void Breceiver_Received(object sender, broadcast.handlerClass e)
        {
            Task.Factory.StartNew(() =>
            {

                notification n = JsonConvert.DeserializeObject<notification>(e.data);

                chat c = n.payload;
                RunOnUiThread(() =>
                {
                    // A message of another conversation is not listed here.
                    if (c.contactID != contactID) return;
                    chats.Add(c);
                    adapter.NotifyItemInserted(chats.Count - 1);
                }
                );
            });
        }

        protected override void OnResume()
        {
            base.OnResume();
            // OnCreate already attached this handler once. Removing it before adding keeps exactly
            // one subscription, however many times the activity resumes.
            breceiver.Received -= Breceiver_Received;
            breceiver.Received += Breceiver_Received;
            // Only intents whose action is "messaging" reach the receiver.
            IntentFilter filter = new IntentFilter("messaging");
            RegisterReceiver(breceiver, filter);
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Every pause unregisters what the matching OnResume registered, so no broadcasts are
            // handled while the activity is in the background.
            UnregisterReceiver(breceiver);
        }

        private void Selectcontact_Click(object sender, EventArgs e)
        {
            search_fragment fragment = new search_fragment("message");
            FragmentTransaction tran = FragmentManager.BeginTransaction();
            fragment.DialogClosed += Search_DialogClosed;
            fragment.Show(tran, "search");
        }

        /// <summary>
        /// Expects the dialog result as "name,id", for example "Name,42", which gives title "Name"
        /// and contactID "42". A result without a comma throws at split[1]. Only the title and
        /// contactID change here; no messages are loaded for the chosen contact.
        /// </summary>
        private void Search_DialogClosed(object sender, string e)
        {
            var split = e.Split(',');
            contactID = split[1];
            title.Text = split[0];

            title.Visibility = Android.Views.ViewStates.Visible;
            selectcontact.Visibility = Android.Views.ViewStates.Gone;

        }

        private void Sendbutton_Click(object sender, EventArgs e)
        {
            // Paths shorter than 5 characters, including the empty default, choose the text
            // branch. Any longer path sends the picked image.
            if (image_path.Length < 5)
            {
                try
                {
                    if (contactID != null && contactID != "")
                    {
                        String m = message.Text;

                        var userid = u.id.ToString();
                        chat c = new chat();

                        // If the contact is not stored, this is null, and the later field accesses
                        // throw into the outer catch, which asks the user to resend.
                        contact conversation2 = new storage().getContact(contactID);

                        if (chats.Count > 0)
                        {
                            // The author and recipient passed here are replaced a few lines below.
                            var f = chats[0];
                            // The timestamp comes from DownloadData().getTimestamp() and must
                            // parse as a double, or the outer catch handles it.
                            c = new chat((int.Parse(contactID)), u.id, double.Parse(new DownloadData().getTimestamp()), DateTime.Now.ToShortDateString(), (m), f.user_author, f.recipient);
                        }
                        else
                        {
                            var rec = conversation2.about + "|" + conversation2.id.ToString() + "|" + conversation2.name + "|" + conversation2.avatar_id + conversation2.email ?? "";
                            c = new chat((int.Parse(contactID)), u.id, double.Parse(new DownloadData().getTimestamp()), DateTime.Now.ToShortDateString(), (m), rec, "");
                        }

                        c.contactID = contactID;
                        // Author and recipient are pipe-joined in the order
                        // about|id|name|avatar_id|email.
                        c.user_author = u.about + "|" + u.id.ToString() + "|" + u.name + "|" + u.avatar_id + "|" + u.email;
                        c.recipient = conversation2.about + "|" + conversation2.id.ToString() + "|" + conversation2.name + "|" + conversation2.avatar_id + "|" + conversation2.email;
                        // The row shows as unsent until the server replies with an id.
                        c.sent = false;

                        // The input is cleared right away, before the network call, so a failed
                        // send leaves the text only in this row and in the error toast.
                        message.Text = "";
                        message.ClearFocus();
                        chats.Add(c);
                        // The reply handler updates this message's row wherever older rows have
                        // moved it by then.
                        int LastItemPosition = chats.Count - 1;
                        adapter.NotifyItemInserted(chats.Count - 1);
                        chat_recycle.SmoothScrollToPosition(LastItemPosition);
                        var imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                        imm.HideSoftInputFromWindow(message.WindowToken, 0);

                        // The network call runs on a thread-pool thread. The closure holds c, m
                        // and userid, so the reply updates this exact message object.
                        ThreadPool.QueueUserWorkItem((object v) =>
                        {
                            string rs = "";
                            string ss = new DownloadData().sendMessage(userid, contactID, m);
                            RunOnUiThread(() =>
                            {
                                try
                                {
                                    // The reply must parse as an integer message id. Otherwise the
                                    // row stays with sent false, is not stored locally, and the
                                    // reply is shown in a toast.
                                    var id = int.Parse(ss);
                                    c.id = id;
                                    c.sent = true;
                                    // IndexOf compares by reference, which finds the current
                                    // position of this row even after older rows were inserted
                                    // above it.
                                    adapter.NotifyItemChanged(chats.IndexOf(c));
                                    // Messages are written to local storage only after the server
                                    // accepts them, so unsent rows are not reloaded by
                                    // fromdatabase.
                                    new storage().insert_chat(c);
                                    rs = ss;
                                }
                                catch (Exception mess)
                                {
                                    Toast.MakeText(this, mess.Message + ss, ToastLength.Long).Show();
                                }
                            });
                        });
                    }
                    else
                    {
                        Toast.MakeText(this, "selectionner d abord un contact", ToastLength.Long).Show();
                    }

                }
                catch (Exception)
                {
                    // Catches parse and null failures raised while building the message, before
                    // any network call is queued.
                    Toast.MakeText(this, "try to resend again", ToastLength.Long).Show();
                }

            }
            else
            {
                try
                {
                    if (contactID != null && contactID != "")
                    {
                        String m = message.Text;

                        var userid = u.id.ToString();
                        chat c = new chat();

                        contact receiver = new storage().getContact(contactID);


                        if (chats.Count > 0)
                        {
                            var f = chats[0];
                            c = new chat((int.Parse(contactID)), u.id, double.Parse(new DownloadData().getTimestamp()), DateTime.Now.ToShortDateString(), (m), f.user_author, f.recipient);
                        }
                        else
                        {
                            var rec = receiver.about + "|" + receiver.id.ToString() + "|" + receiver.name + "|" + receiver.avatar_id + receiver.email ?? "";
                            c = new chat((int.Parse(contactID)), u.id, double.Parse(new DownloadData().getTimestamp()), DateTime.Now.ToShortDateString(), (m), rec, "");
                        }


                        c.contactID = contactID;
                        c.user_author = u.about + "|" + u.id.ToString() + "|" + u.name + "|" + u.avatar_id + "|" + u.email;
                        c.recipient = receiver.about + "|" + receiver.id.ToString() + "|" + receiver.name + "|" + receiver.avatar_id + "|" + receiver.email;
                        c.sent = false;

                        message.Text = "";
                        message.ClearFocus();

                        // The local copy path is stored on the row. The upload below still sends
                        // the original picked file at image_path.
                        c.image_local_path = compressImage(this.image_path);



                        chats.Add(c);
                        int LastItemPosition = chats.Count - 1;
                        adapter.NotifyItemInserted(chats.Count - 1);
                        chat_recycle.SmoothScrollToPosition(LastItemPosition);
                        var imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                        imm.HideSoftInputFromWindow(message.WindowToken, 0);



                        ThreadPool.QueueUserWorkItem((object v) =>
                        {
                            string rs = "";
                            // The user id is read again from storage here. The picked path itself
                            // is uploaded, not the compressed copy.
                            string ss = new DownloadData().send_message(image_path, m, new storage().getUser().id.ToString(), contactID);
                            RunOnUiThread(() =>
                            {
                                try
                                {
                                    var id = int.Parse(ss);
                                    c.id = id;
                                    c.sent = true;
                                    adapter.NotifyItemChanged(chats.IndexOf(c));
                                    new storage().insert_chat(c);
                                    rs = ss;
                                    // Only a successful upload hides the preview and clears
                                    // image_path. After a failure the path stays, so the next tap
                                    // resends the image.
                                    tobesent.Visibility = Android.Views.ViewStates.Gone;
                                    image_path = "";
                                    imm.HideSoftInputFromWindow(message.WindowToken, 0);
                                }
                                catch (Exception mess)
                                {
                                    Toast.MakeText(this, mess.Message + ss, ToastLength.Long).Show();
                                }
                            });
                        });
                    }
                    else
                    {
                        Toast.MakeText(this, "selectionner d abord un contact", ToastLength.Long).Show();
                    }

                }
                catch (Exception)
                {
                    Toast.MakeText(this, "try to resend again", ToastLength.Long).Show();
                }
            }




        }

        /// <summary>
        /// Adds whole seconds to the UTC epoch and converts to local time. For example, 86400 gives
        /// 1970-01-02 00:00 UTC before conversion.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dtDateTime;
        }

        public string compressImage(String path)
        {
            // BitmapFactory.DecodeFile returns null for a file it cannot decode, and the Compress
            // call below then throws to the caller.
            var bitmapImage = Android.Graphics.BitmapFactory.DecodeFile(path);
            // The name comes from the short time string, so two images saved in the same minute
            // get the same name. FileMode.Create then overwrites the earlier file.
            string fileName = System.DateTime.Now.ToShortTimeString() + ".jpg"; //set the file name
            string path_to_save = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), fileName); // create and find the location of the file


            using (System.IO.FileStream stream = System.IO.File.Open(path_to_save, System.IO.FileMode.Create))
            {
                bitmapImage.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 80, stream);
                stream.Close();
            }
            //save the file

            return path_to_save;
        }

        public void send_message_image()
        {
        }

        /// <summary>
        /// Pull-to-refresh asks the server for messages older than those shown. frominternet turns
        /// the spinner off when it finishes.
        /// </summary>
        private void Refresh_Refresh(object sender, EventArgs e)
        {
            refresh.Refreshing = true;
            frominternet(contactID);
        }

        public void frominternet(string contactID)
        {
            // Both values are changed only inside the UI-thread callback and read there after the
            // loop.
            bool added = false;
            int number = 0;

            // The lowest id already in chats is the cursor sent to the server for older
            // messages. With an empty list it is 0, and the server answers with the newest.
            var last = chats.OrderBy(x => x.id).FirstOrDefault();
            var lastid = last?.id ?? 0;
            Task.Factory.StartNew(() =>
            {


                try
                {
                    // The request runs on a background task with the user id, the id cursor and
                    // the contact id.
                    List<chat> data = new DownloadData().get_messageOld(this.u.id.ToString(), lastid.ToString(), contactID);


                    // The list and adapter are changed only on the UI thread.
                    RunOnUiThread(() =>
                    {
                    if (data != null)
                    {
                        // Sorting newest first and then inserting each at index 0 leaves the new
                        // block oldest first at the top. For example, ids 7, 5, 6 sort to 7, 6, 5
                        // and end up as 5, 6, 7 above the existing rows.
                        data = data.OrderByDescending(x => x.id).ToList();
                        foreach (var element in data)
                        {

                            // Elements with id 9999999 are neither shown nor stored.
                            if (element.id != 9999999)
                            {
                                //recherche si existant
                                if (chats.Where(vc => element.id == vc.id).FirstOrDefault() == null)
                                {
                                    chats.Insert(0, element);
                                    new storage().insert_chat(element);
                                    added = true;
                                    number++;
                                }
                            }

                        }

                    }

                        if (added)
                        {
                            // One range notification covers all rows inserted at the top. For
                            // example, 3 new rows give positions 0 to 2.
                            adapter.NotifyItemRangeInserted(0, number);
                        }
                        // The spinner stops whether or not data came back.
                        refresh.Refreshing = false;
                    });
                }
                catch (Exception mess)
                {
                    // Errors from the request are shown, and the spinner stops, on the UI thread
                    // because the task runs on a background thread.
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, mess.Message, ToastLength.Long).Show();
                        refresh.Refreshing = false;
                    });
                }

            });
        }


        /// <summary>
        /// Loads this contact's stored messages synchronously on the calling thread. It uses the
        /// same newest-first, insert-at-0 order as frominternet, so they end up oldest first, and
        /// it notifies once for each inserted row.
        /// </summary>
        public void fromdatabase(string contactID)
        {
            try
            {
                //try store local
                var data = new storage().get_chats(int.Parse(contactID));
                var sortedDesending = data.OrderByDescending(x => x.id);
                if (data != null)
                {
                    foreach (var element in sortedDesending)
                    {
                        // Rows already in the list, matched by id, are not inserted again.
                        if (chats.Where(vc => element.id == vc.id).FirstOrDefault() == null)
                        {
                            chats.Insert(0, element);
                            adapter.NotifyItemInserted(0);
                        }



                    }

                }

            }
            catch (Exception mess)
            {
                // A non-numeric contactID or a storage failure only shows a toast, which leaves
                // the list as it was.
                Toast.MakeText(this, mess.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// A null callback is rejected before the picker starts. The stored callback is invoked
        /// later from OnActivityResult.
        /// </summary>
        public void GetImage(OnImageResultHandler callback)
        {
            if (callback == null)
                throw new ArgumentException("OnImageResultHandler callback cannot be null.");

            _imagePickerCallback = callback;

            InitializeMediaPicker();
        }

        public void InitializeMediaPicker()
        {
            // SetAction replaces the pick action with get-content, and the chooser lets the user
            // pick the app. Request code 1000 is the one OnActivityResult checks for.
            var imageIntent = new Intent(Intent.ActionPick, Android.Provider.MediaStore.Images.Media.ExternalContentUri);
            imageIntent.SetType("image/*");
            imageIntent.SetAction(Intent.ActionGetContent);

            StartActivityForResult(Intent.CreateChooser(imageIntent, "Select Picture"), 1000);
        }


        protected override void OnActivityResult(int requestCode,
                            [GeneratedEnum] Result resultCode,
                            Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Other request codes, and results other than Ok, return without invoking the stored
            // callback.
            if (requestCode == 1000)
            {
                if (resultCode == Result.Ok)
                {

                    String imagePath = null;

                    // The content uri of the chosen item, which GetPathToImage resolves to a file
                    // path.
                    Android.Net.Uri uri = data.Data;

                    try
                    {
                        // A provider with no matching media row throws here, into the catch.
                        image_path = GetPathToImage(uri);
                        tobesent.Visibility = Android.Views.ViewStates.Visible;
                      
                        // Picasso loads the preview from the uri at a height of 100, and the zero
                        // width keeps the aspect ratio.
                        Picasso.With(this).Load(uri).Resize(0, 100).Into(tobesent);

                    }
                    catch (Exception)
                    {
                        Toast.MakeText(this, "erreur", ToastLength.Long).Show();
                    }

                    // The callback receives this local variable and runs even when resolving the
                    // path failed.
                    var success = imagePath != null;

                    _imagePickerCallback.Invoke(success, imagePath);

                }
            }
            else
            {
                return;
            }

        }

        /// <summary>
        /// Resolves a picked content uri in two queries. The first reads column 0 of the picked row
        /// and keeps the text after the last ':', so "image:31" gives "31". The second looks up
        /// that _id in the external images table and returns its Data column. A null cursor returns
        /// null, and a missing row throws to the caller.
        /// </summary>
        private string GetPathToImage(Android.Net.Uri uri)
        {
            var id = "";
            using (var cursor = ContentResolver.Query(uri, null, null, null, null))
            {

                cursor.MoveToFirst();
                string document_id = cursor.GetString(0);
                id = document_id.Substring(document_id.LastIndexOf(":") + 1);
            }

            string path = null;

            string selection = "_id =? ";

            using (var cursor = ContentResolver.Query(Android.Provider.MediaStore.Images.Media.ExternalContentUri, null, selection, new string[] { id }, null))
            {
                if (cursor == null) return path;

                var columnIndex = cursor.GetColumnIndexOrThrow(Android.Provider.MediaStore.Images.Media.InterfaceConsts.Data);
                cursor.MoveToFirst();
                path = cursor.GetString(columnIndex);
            }

            return path;
        }


        /// <summary>
        /// Set by GetImage and invoked once for each Ok result with request code 1000.
        /// </summary>
        protected OnImageResultHandler _imagePickerCallback;
        public delegate void OnImageResultHandler(bool success, string imagePath);



        /// <summary>
        /// The base call finishes the activity, and the explicit Finish that follows repeats that
        /// request.
        /// </summary>
        public override void OnBackPressed()
        {


            base.OnBackPressed();
            Finish();
        }


    }
}
