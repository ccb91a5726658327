using Android.Opengl;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Util;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace prilerel
{
    public class times
    {
        /// <summary>
        /// Treats the value as seconds since 1970-01-01 UTC and returns it in the device's local
        /// zone, so 86400 gives 2 Jan 1970 00:00 UTC shown as local time.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dtDateTime;
        }

        public string ago(Double timestamp)
        {
            DateTime date = UnixTimeStampToDateTime(timestamp);
            // Both sides are local time, so zone offsets cancel. A timestamp in the future gives a
            // negative span, every check below fails and the result is "maintenant".
            TimeSpan diff = DateTime.Now - date;
            string dateFormated = "";

            // Days counts whole days: 1 to 4 give a count, 5 or more show the short date in the
            // current culture.
            if (diff.Days >= 1)
            {
                if(diff.Days < 5)
                {
                    dateFormated = "Il y a " + diff.Days.ToString() + " jours";
                }
                else
                    dateFormated = date.ToShortDateString();
            }
            else if (diff.Hours > 0)
            {
                // Hours is the part within the day (0 to 23), not total hours, so 90 minutes gives
                // 1.
                dateFormated = "Il y a " + diff.Hours.ToString() + " heure";
            }
            else if (diff.Minutes > 0)
            {
                dateFormated = "Il y a " + diff.Minutes.ToString() + " minutes";
            }
            else
            {
                dateFormated = "maintenant";
            }

            return dateFormated;
        }

        public string htag(string text)
        {
            // HTML tags and entities are resolved first, so the scan sees plain characters.
            text = Android.Text.Html.FromHtml(text).ToString();
            // The text is reassigned inside the loop, so the bound and later indexes apply to the
            // replaced text.
            for (int i = 0; i < text.Length; i++)
            {
                //Linkify text names
                //for name
                if (text.ElementAt(i) == '@' || text.ElementAt(i) == '#')
                {
                    string nameid = text.Substring(i);
                    string names = "";
                    //let's go to ']'
                    for (int j = 0; j < nameid.Length; j++)
                    {
                        // A marker before the bracket starts another marker.
                        if (j > 0 && (nameid.ElementAt(j) == '@' || nameid.ElementAt(j) == '#')) break;
                        if (nameid.ElementAt(j) == ']')
                        {
                            // Takes the marker up to and with the bracket, e.g. "@[bob]".
                            names = nameid.Substring(0, j + 1);
                            break;
                        }
                    }


                    //remove the []
                    string textId = "";
                    for (int t = 0; t < names.Length; t++)
                        if (names.ElementAt(t) != '['
                            && names.ElementAt(t) != ']'
                            && names.ElementAt(t) != '@'
                            && names.ElementAt(t) != '#')
                            textId += names.ElementAt(t);

                    //now we should have the id or space, end and strip it
                    //we don't want spaces! lets remove them
                    textId = textId.Replace(" ", string.Empty);

                    //make an http request and search for that user or tag
                    string idOrTag = "";

                    // One blocking request is made per marker, even when textId is empty. The
                    // response body is used verbatim as the replacement.
                    if (text.ElementAt(i) == '@')
                        idOrTag = new WebClient().DownloadString(repository.DownloadData.server + "mobile/htags.php?type=user&tag=" + Uri.EscapeDataString(textId));


                    else if (text.ElementAt(i) == '#')
                        idOrTag = new WebClient().DownloadString(repository.DownloadData.server + "mobile/htags.php?type=use&tag=" + Uri.EscapeDataString(textId)) ?? "";

                    //get position where [ANY NAME] begins (butbefore it do not find the last ] ) and ends
                    int end = 0;
                    int init = 0;

                    for (int z = 0; z < names.Length; z++)
                    {
                        if (names.ElementAt(z) == '[')
                            init = z;
                        if (names.ElementAt(z) == ']')
                        {
                            end = z;
                            break;
                        }

                    }


                    // From the last '[' to the end of names, which ends at the first ']'. For names
                    // "@[bob]", init is 1, giving "[bob]".
                    string subtText = names.Substring(init);


                    // With no ']' after the marker before the next one, names is empty, so subtText
                    // is empty and the text is left unchanged.
                    if (subtText != string.Empty)
                    {
                        // Every occurrence of subtText in the whole text is replaced, not only the
                        // one at i.
                        string replaceText = text.Replace(subtText, idOrTag);

                        //now the textsnippet where the name was found exists like this @[name]


                        if (text.ElementAt(i) == '#') { text.IndexOf('#'); }
                        else { text.IndexOf('@'); }

                        // An empty server response gives '\0' here, not found.
                        text.IndexOf(idOrTag.LastOrDefault());

                        text = replaceText;
                    }

                }
            }

            return text;
        }
    }
}
