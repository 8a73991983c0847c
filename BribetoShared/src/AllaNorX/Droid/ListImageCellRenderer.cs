/*
 * Draws ListImageCell rows on Android over the base ViewCellRenderer's view, giving each row a
 * white background. When the row's parent is a native ListView, that list's divider is replaced
 * with a one-pixel white line.
 */
using Xamarin.Forms.Platform.Android;
using Android.Views;
using Android.Content;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Graphics;
using AColor = Android.Graphics.Color;
using XColor = Xamarin.Forms.Color;
using Xamarin.Forms;
using Bribeto.Shared;

[assembly: ExportRenderer (typeof(ListImageCell), typeof(AllaNorX.Droid.ListImageCellRenderer))]

namespace AllaNorX.Droid
{
	public class ListImageCellRenderer : ViewCellRenderer
	{
		protected override global::Android.Views.View GetCellCore (Cell item,
			global::Android.Views.View convertView, ViewGroup parent, Context context)
		{
			global::Android.Views.View cellCore = base.GetCellCore (item, convertView, parent, context);
			if (cellCore != null) {
				cellCore.SetBackgroundColor (global::Xamarin.Forms.Platform.Android.ColorExtensions.ToAndroid (XColor.White));
				// The divider belongs to the parent list, so each cell that is built sets it again
				// with a new drawable.
				if (parent is global::Android.Widget.ListView) {
					ShapeDrawable shapeDrawable = new ShapeDrawable ();
					// An intrinsic height of 1 together with DividerHeight 1 below gives a
					// single-pixel divider line.
					shapeDrawable.SetIntrinsicHeight (1);
					shapeDrawable.Paint.Set (new Paint () {
						Color = global::Xamarin.Forms.Platform.Android.ColorExtensions.ToAndroid (XColor.FromHex ("FFFFFF"))
					});
					(parent as global::Android.Widget.ListView).Divider = shapeDrawable;
					(parent as global::Android.Widget.ListView).DividerHeight = 1;
				}
			}
			return cellCore;
		}

	}
}
