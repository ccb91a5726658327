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
        /// coloured. It runs synchronously inside binding, with one blocking download per tag
        /// character.
        /// </summary>
        public void htag(string text, TextView textview) {

            bool is_hastag = false;

            //replace the tag
            text = Android.Text.Html.FromHtml(text).ToString();
            SpannableString ss = new SpannableString(string.Empty);
            int hashtagStartIndex = 0;
            for (int i = 0; i < text.Length; i++) {
                int tag_end = 0;
                if (text[i] == '@' || text[i] == '#') {
                    hashtagStartIndex = i;
                    string tag_uri = text.Substring(i);
                    string found_tag = "";
                    for (int x = 0; x < tag_uri.Length; x++) {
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

                    // The second argument is a length, measured from the start of found_tag, not
                    // an end index.
                    string tag_name_to_replace = found_tag.Substring(substr_length2, substr_length1);
                    // An empty match leaves the text unchanged and this tag is not coloured.
                    if (tag_name_to_replace != string.Empty) {
                        string messagetag = text.Replace(tag_name_to_replace, tag_name);

                        if (text[i] == '#') {
                            // Uses the first occurrence in the whole text, so with several tags of
                            // one kind the colour starts at the first one.
                            hashtagStartIndex = text.IndexOf('#');
                        }
                        else {
                            hashtagStartIndex = text.IndexOf('@');
                        }

                        tag_end = text.IndexOf(tag_name[tag_name.Length - 1]);
                        is_hastag = true;
                        // Each tag found rebuilds ss from the original text, so only the last
                        // tag's replacement and colour survive.
                        ss = new SpannableString(messagetag);
                        // Out-of-range span indexes are swallowed here, leaving the text
                        // uncoloured rather than failing the bind.
                        try {
                            ss.SetSpan(new ForegroundColorSpan(Color.Rgb(40, 163, 163)), hashtagStartIndex, tag_end - 1, SpanTypes.ExclusiveExclusive);
                        }
                        catch (System.Exception) {

                        }
                    }
                }
            }

            if (!is_hastag) {
                ss = new SpannableString(text);
            }
            textview.SetText(ss, TextView.BufferType.Spannable);
            textview = null;
            text = "";
        }

        /// <summary>
        /// Runs htag on every bind, so scrolling triggers its network lookups again.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            var viewHolder = holder as comment_viewholder;
            var post = posts[position];
            htag(post.comment_content, viewHolder.comment_content);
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
