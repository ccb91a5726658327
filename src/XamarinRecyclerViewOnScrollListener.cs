/*
 * Watches a RecyclerView's scrolling and raises LoadMoreEvent when the last adapter item is within
 * the visible range.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;

namespace prilerel
{
    public class XamarinRecyclerViewOnScrollListener : RecyclerView.OnScrollListener
    {
        public delegate void LoadMoreEventHandler(object sender, EventArgs e);
        public event LoadMoreEventHandler LoadMoreEvent;
        private LinearLayoutManager LayoutManager;

        public XamarinRecyclerViewOnScrollListener(LinearLayoutManager layoutManager)
        {
            LayoutManager = layoutManager;
        }

        public override void OnScrolled(Android.Support.V7.Widget.RecyclerView recyclerView, int dx, int dy)
        {
            base.OnScrolled(recyclerView, dx, dy);
            int visibleItemCount = recyclerView.ChildCount;
            int totalItemCount = recyclerView.GetAdapter().ItemCount;
            int pastVisiblesItem = LayoutManager.FindFirstVisibleItemPosition();

            // Fires once the visible children reach the end: with 5 visible and the first visible
            // at position 15, 5 + 15 = 20 meets a total of 20. It fires on every scroll callback
            // while this holds, and passes null event args.
            if ((visibleItemCount + pastVisiblesItem) >= totalItemCount)
            {
                //End has been reached
                LoadMoreEvent(this, null);
            }
        }
    }
}
