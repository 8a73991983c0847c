/*
 * Staff write a short message here, pick who gets it and may attach one photo; Send then posts it
 * to the server as a multipart form. The picker's items are built from _recipients in the same
 * order, so a selected index maps straight to a facility id. Send checks for text, disables the
 * Send button, uploads through App.restClient and, on success, shows a toast and closes the page.
 * Any failure shows a toast with the error instead and leaves the page open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    /// <summary>
    /// Quick Share for staff: a message, with a photo if chosen, to everyone or to one of the
    /// staff member's classes or groups.
    /// </summary>
    public class MsgUploadView : BaseView
    {
        protected Picker _recipientPicker;
        protected Editor _messageEditor;
        protected Label _photoLabel;
        protected Button _btnSend;
        protected FileResult _photo;
        protected List<Tuple<long, string>> _recipients;

        public MsgUploadView()
        {
            Title = Config.MSG_ADD_TITLE;

            // Index 0 is always "Everyone" under Config.DEFAULT_FACILITY_ID. Subscribed facilities
            // with that same id are filtered out below, so it is never listed twice.
            _recipients = new List<Tuple<long, string>> { Tuple.Create(Config.DEFAULT_FACILITY_ID, "Everyone") };
            _recipients.AddRange(SubscribedManager.Instance.Facilities
                .Where(f => f.Id != Config.DEFAULT_FACILITY_ID)
                .Select(f => Tuple.Create(f.Id, f.Name)));

            _recipientPicker = new Picker { Title = "To", ItemsSource = _recipients.Select(r => r.Item2).ToList(), SelectedIndex = 0 };
            _messageEditor = new Editor { Placeholder = "Message", HeightRequest = 150 };
            _photoLabel = new Label { Text = "No photo", TextColor = Color.Gray };

            var btnPhoto = new Button { Text = "Add Photo" };
            btnPhoto.Clicked += async (sender, e) =>
            {
                // Cancelling the picker returns null, so the earlier photo is kept rather than
                // cleared.
                _photo = await MediaPicker.PickPhotoAsync() ?? _photo;
                _photoLabel.Text = _photo?.FileName ?? "No photo";
            };

            _btnSend = new Button { Text = "Send" };
            _btnSend.Clicked += (sender, e) => Send();

            Content = new StackLayout
            {
                Padding = new Thickness(8),
                Children = { _recipientPicker, _messageEditor, btnPhoto, _photoLabel, _btnSend }
            };
        }

        protected async void Send()
        {
            if (string.IsNullOrWhiteSpace(_messageEditor.Text))
            {
                new Toaster().Notify(Config.MSG_ADD_TITLE, "Please enter a message.");
                return;
            }
            // The button stays disabled for the whole upload, which stops a second tap from
            // posting the message twice; finally turns it back on after both success and failure.
            _btnSend.IsEnabled = false;
            try
            {
                var content = new MultipartFormDataContent
                {
                    { new StringContent(_recipients[Math.Max(_recipientPicker.SelectedIndex, 0)].Item1.ToString()), "f_id" },
                    { new StringContent(_messageEditor.Text), "text" }
                };
                if (_photo != null)
                {
                    content.Add(new StreamContent(await _photo.OpenReadAsync()), "photo", _photo.FileName);
                }
                var response = await App.restClient.PostAsync("https://app.example/api/msg/", content);
                // A non-success status throws here, so control goes to the catch: no success
                // toast, and the page stays open with the text still in it.
                response.EnsureSuccessStatusCode();
                new Toaster().Notify(Config.MSG_ADD_TITLE, "Your message was sent.");
                await PopAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("MsgUploadView.Send: {0}", ex.GetBaseException().Message);
                new Toaster().Notify(Config.MSG_ADD_TITLE, App.TranslateException(ex.GetBaseException().Message));
            }
            finally
            {
                _btnSend.IsEnabled = true;
            }
        }
    }
}
