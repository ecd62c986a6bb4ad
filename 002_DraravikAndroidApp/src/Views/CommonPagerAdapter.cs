/*
 * Feeds a ViewPager with views that already live in its container: ids are registered in page
 * order, each page is looked up by id when requested, and nothing is removed when a page is
 * destroyed.
 */
using System.Collections.Generic;
using AndroidX.ViewPager.Widget;
using Android.OS;
using Android.Views;


namespace Draravik.AndroidApp.Views
{
    public class CommonPagerAdapter : PagerAdapter
    {
        List<int> pageIds = new List<int>();

        public void InsertViewId(int id)
        {
            pageIds.Add(id);
        }

        public override int Count => pageIds.Count;

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            return container.FindViewById(pageIds[position]);
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            // The pages belong to the layout and stay in the container, so InstantiateItem finds
            // them again.
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object) => view == @object;
    }
}
