using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Refractored.Controls;
using Square.Picasso;
using Fragment = Android.Support.V4.App.Fragment;

namespace prilerel {
    public class comment_adapter : Android.Support.V7.Widget.RecyclerView.Adapter {
       public Context context;

        public List<comment> posts { get; set; }
        public event System.EventHandler<event_click_args> ItemClick;
        public override int ItemCount {
            get { return posts.Count; }
        }

        public comment_adapter(List<comment> posts) {
            this.posts = posts;
        }

        private void OnClick(event_click_args args) {
            if (ItemClick != null)
                ItemClick(this, args);
        }
        /// <summary>
        /// Builds the comment text with @ or # tags replaced by a name from the web service and
        /// coloured. It runs on a worker, with one blocking download per tag character, and sets
        /// the text on the UI thread.
        /// </summary>
        public void htag(string text, TextView textview) {

            bool is_hastag = false;

            //replace the tag
            text = Android.Text.Html.FromHtml(text).ToString();
            SpannableString ss = new SpannableString(string.Empty);
            List<int[]> spans = new List<int[]>();
            int hashtagStartIndex = 0;
            for (int i = 0; i < text.Length; i++) {
                int tag_end = 0;
                if (text[i] == '@' || text[i] == '#') {
                    hashtagStartIndex = i;
                    string tag_uri = text.Substring(i);
                    string found_tag = "";
                    for (int x = 0; x < tag_uri.Length; x++) {
                        // A tag character before the bracket starts another tag.
                        if (x > 0 && (tag_uri[x] == '@' || tag_uri[x] == '#')) break;
                        if (tag_uri[x] == ']') {
                            // Takes the tag character up to and with the bracket, e.g. "@[bob]".
                            found_tag = tag_uri.Substring(0, x + 1);
                            tag_end = x + 1;
                            break;
                        }
                    }
                    string removal = "";
                    for (int x = 0; x < found_tag.Length; x++) {
                        if (found_tag[x] != '[' && found_tag[x] != ']' && found_tag[x] != '@' && found_tag[x] != '#') {
                            removal += found_tag[x].ToString();
                        }
                    }
                    // Strips brackets, tag characters and spaces to form the lookup key. For
                    // example "@[bob smith]" gives "bobsmith".
                    removal = removal.Replace(" ", string.Empty);
                    string tag_name = "";
                    if (text[i] == '@') {
                        tag_name = new System.Net.WebClient().DownloadString(repository.DownloadData.server + "mobile/htags.php?type=user&tag=" + System.Uri.EscapeDataString(removal));
                    }
                    else if (text[i] == '#') {
                        tag_name = new System.Net.WebClient().DownloadString(repository.DownloadData.server + "mobile/htags.php?type=use&tag=" + System.Uri.EscapeDataString(removal)) ?? "";
                    }
                    int substr_length1 = 0, substr_length2 = 0;
                    for (int x = 0; x < found_tag.Length; x++) {
                        if (found_tag[x] == '[') {
                            substr_length2 = x;
                        } if (found_tag[x] == ']') {
                            substr_length1 = x;
                            break;
                        }
                    }

                    // From the last '[' to the end of found_tag, which ends at the first ']'.
                    string tag_name_to_replace = found_tag.Substring(substr_length2);
                    // An empty match leaves the text unchanged and this tag is not coloured.
                    if (tag_name_to_replace != string.Empty) {
                        string messagetag = text.Replace(tag_name_to_replace, tag_name);

                        if (text[i] == '#') {
                            hashtagStartIndex = text.IndexOf('#', i);
                        }
                        else {
                            hashtagStartIndex = text.IndexOf('@', i);
                        }

                        // The name stands where the '[' stood; tag_end is one past its end.
                        tag_end = i + substr_length2 + tag_name.Length + 1;
                        is_hastag = true;
                        // The scan goes on in the replaced text, and each tag's colour is set
                        // again on the rebuilt ss.
                        text = messagetag;
                        ss = new SpannableString(messagetag);
                        spans.Add(new int[] { hashtagStartIndex, tag_end - 1 });
                        // Out-of-range span indexes are swallowed here, leaving the text
                        // uncoloured rather than failing the bind.
                        try {
                            foreach (int[] span in spans)
                                ss.SetSpan(new ForegroundColorSpan(Color.Rgb(40, 163, 163)), span[0], span[1], SpanTypes.ExclusiveExclusive);
                        }
                        catch (System.Exception) {

                        }
                    }
                }
            }

            if (!is_hastag) {
                ss = new SpannableString(text);
            }
            TextView view = textview;
            ((Android.App.Activity)context).RunOnUiThread(() => view.SetText(ss, TextView.BufferType.Spannable));
            textview = null;
            text = "";
        }

        /// <summary>
        /// Runs htag on a worker on every bind, so scrolling triggers its network lookups again.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            var viewHolder = holder as comment_viewholder;
            var post = posts[position];
            System.Threading.Tasks.Task.Run(() => htag(post.comment_content, viewHolder.comment_content));
            // Converts the stored time into relative wording through times.ago.
            viewHolder.comment_time.Text = new times().ago(post.comment_time);
            viewHolder.comment_author.Text = post.comment_author;
            viewHolder.commentcrowbtn.Text = "crown";
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType) {
            return new comment_viewholder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.comment_row, parent, false));
        }
        public class event_click_args {
            public string element { get; set; }

            public int position { get; set; }
            public event_click_args(int position, string ele) {
                element = ele;
                this.position = position;
            }
        }
    }
}
