/*
 * Shows the shared CustomSwitch on Android as a native Switch that takes its on and off captions
 * from the element. The native control is built once, when an element is first attached, and is
 * handed to the base renderer through SetNativeControl.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Graphics;

using Xamarin.Forms;

using AColor = Android.Graphics.Color;
using XColor = Xamarin.Forms.Color;
using Bribeto.Shared;

using Xamarin.Forms.Platform.Android;


[assembly: ExportRenderer(typeof(CustomSwitch), typeof(AllaNorX.Droid.CustomSwitchRenderer))]
namespace AllaNorX.Droid
{
    public class CustomSwitchRenderer : ViewRenderer<CustomSwitch, Android.Widget.Switch>
    {        
        public CustomSwitchRenderer(Context context)
            : base(context)
        {            
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CustomSwitch> e)
        {
            base.OnElementChanged(e);

            // Returns when the renderer is leaving an old element or has no element, so a control
            // is built only on first attachment and never a second time.
            if (e.OldElement != null || Element == null)
                return;
            CustomSwitch customSwitch = Element;
            Android.Widget.Switch switchCtrl = new Android.Widget.Switch(this.Context)
            {
                TextOn = customSwitch.TextOn,
                TextOff = customSwitch.TextOff
            };
            SetNativeControl(switchCtrl);
  
        }
     
    }
}
