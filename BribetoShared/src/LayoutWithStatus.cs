/*
 * Builds an absolute layout that holds full-size and centered views, with a translucent status
 * label on top. Content must be added before CompleteSetup, which creates the label and adds it
 * last so it sits above earlier children. SetStatus needs CompleteSetup first, since the label is
 * null until then.
 */
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class LayoutWithStatus : AbsoluteLayout
    {
		#region Fields

        protected double _statusYPos;
        protected Label _statusLabel;

		#endregion

		#region Properties

        public Label StatusLabel { get { return _statusLabel; } }

		#endregion

		#region API

        /// <summary>
        /// statusYPos is the label's proportional vertical position: 0 is the top, 1 the bottom and
        /// 0.5 the centre.
        /// </summary>
        public LayoutWithStatus(double statusYPos=0.5)
        {
            _statusYPos = statusYPos;

            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        public void AddFullView(View element)
        {
            SetLayoutBounds(element, new Rectangle(0, 0, 1, 1));
            SetLayoutFlags(element, AbsoluteLayoutFlags.All);

            Children.Add(element);
        }

        public void AddCentered(View element, double x=0.5, double y=0.5)
        {
            SetLayoutFlags(element, AbsoluteLayoutFlags.PositionProportional);
            SetLayoutBounds(element, new Rectangle(x, y, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            Children.Add(element);
        }

        public void CompleteSetup()
        {
            _statusLabel = new Label() {
                TextColor = Color.Gray,
                FontSize=Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(15),
                BackgroundColor = Color.White,
                Opacity = 0.7
            };
            AddCentered(this._statusLabel, 0.5, _statusYPos);
        }

        /// <summary>
        /// The text change is posted to the main thread, so background threads can update the
        /// status too.
        /// </summary>
        public void SetStatus(string str="")
        {
            Device.BeginInvokeOnMainThread(() => {
                _statusLabel.Text = str;
            });
        }
        #endregion
    }
}
