using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Bribeto.Shared
{
	public class Attachment
	{
		[JsonProperty("url")]
		public string Url { get; set; }
		
		[JsonProperty("title")]
		public string Title { get; set; }
		
		[JsonProperty("x")]
		public short? X { get; set; }

		[JsonProperty("y")]
		public short? Y { get; set; }

		/// <summary>
		/// Attachments carrying an X dimension are treated as images.
		/// </summary>
		public bool IsImage()
		{
			return X != null;
		}
	}

	public class MsgModel
	{
		static double DeviceWidth = 0.0;

		[JsonProperty ("url")]
		public string Link { get; set; }

		[JsonProperty ("date")]
		public string PublishDate { get; set; }

		[JsonProperty ("sid")]
		public long Id { get; set; }

		[JsonProperty ("f_id")]
		protected long? RecipientType { get; set; }

		// Display names for group members (not the intended group)
		[JsonProperty ("fname")]
		public string FName { get; set; }

		[JsonProperty("f_ids")]
		public List<long> FacilityIds { get; set; } = new List<long>();

		// The title is the intended group name if the of the page.
		public string Title {
			get {
				// Spaces pad the group name for display; broadcast messages get no title.
				return IsNotifyAll () ? "" : " " + FName + " ";
			}
		}

		// Concatenation of the date for the subtitle and the name of the list item for the menu list
		public string DateTimePlusTitle {
			get {
				return IsNotifyAll () ?
					PublishDate :
					PublishDate + " | " + FName;
			}
		}

		public bool IsNotifyAll ()
		{
			// Messages addressed to the default facility are treated as going to everyone.
			return RecipientType == Config.DEFAULT_FACILITY_ID;
		}

		[JsonProperty ("text")]
		public string Text { get; set; }

		public string TextForList {
			get {
				return Text;
			}
		}

		public Int16 Notify { get; set; }

		/* These special icons are hardcoded in the ETMS
		 * Special icons are currently: welcome, alert, swap, news, blank, feedback
		 */
		[JsonProperty ("icon")]
		public string Icon { 
			get 
			{
                // Sign-up notices use add.png.
                if (icon == "account") 
					return "add"; // The icon source for new sign-ups should be add.png.

                // An explicit server icon wins; otherwise a null recipient or the Notify level
                // picks a built-in one.
                if (!String.IsNullOrEmpty(icon))
                {
                    return icon;
                }
                else if (RecipientType == null)
                {
                    // Contact Support item
                    return "feedback";
                }
                else if (this.Notify > 1)
                {
                    // red exclamation icon
                    return "alert";
                }
                else if (this.Notify == 1)
                {
                    // gray megaphone
                    return "news";
                }
                else
                {
                    return "blank";
                }
			}

            set
            {
                this.icon = value;
            }
		}

		protected string icon;

		public bool HasImage ()
		{
			return GetFirstImage () != null;
		}

		public Attachment GetFirstImage ()
		{
			if (this.Attachments != null)
			{
				foreach (var att in this.Attachments)
				{
					if (att.IsImage())
					{
						return att;
					}
				}
			}

			// Effectively Image.HasImage() == false
			return null;
		}

		[JsonProperty ("atts")]
		public Attachment[] Attachments { get; set; }

		public ImageSource AttachmentSource
		{
			get
            {
                Attachment att = this.GetFirstImage();

                if (att != null)
                {
                    string url = att.Url;
                    // Caching is turned off, so the image is fetched again on each load.
                    UriImageSource uri = new UriImageSource();
                    uri.Uri = new Uri(url);
                    uri.CachingEnabled = false;
                    uri.CachingEnabled = false;
                    return uri;
                }
                return ImageSource.FromFile ("blank.png");
			}
		}

        public short? ScaledAttachmentHeight
        {
            get
            {
                // Scaled based on width relative to the screen
                if (DeviceWidth == 0.0)
                {
                    // Screen width in device-independent units, computed once and shared by all
                    // messages.
                    DeviceWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
                }
                Attachment att = this.GetFirstImage();
                if (att != null)
                {
                    // Height keeps the aspect ratio at full screen width, e.g. an 800x600 image on
                    // a 400-unit screen gives scale 2 and height 300; Y must be set whenever X is,
                    // and the result is truncated to a short.
                    double scale = att.X.Value / DeviceWidth;
                    return (short)(att.Y.Value / scale);
                }
                // Default height when there is no image.
                return 100;
            }
        }

        public ImageSource IconSource
        {
            get
            {
                return ImageSource.FromFile(Icon + ".png");
            }
        }
    }
}
