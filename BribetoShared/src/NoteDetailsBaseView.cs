/*
 * Shared note editor: the entry's comment is shown in an editor inside a scroll view, edits report
 * through OnFieldChanged, and the editor is focused each time the page appears. The class name is
 * fetched asynchronously and stored on the entry on the main thread. On iOS the scroll view
 * returns to the top whenever the editor gains or loses focus.
 */
using System;

using Xamarin.Forms;

namespace Bribeto.Shared
{
    public abstract class NoteDetailsBaseView : UserEntryShared
    {
        public NoteDetailsBaseView(UserEntryModel item, UserEntryViewModel viewModel) : base(item, viewModel)
        {
            ((NotesViewModel)viewModel).GetClassName().ContinueWith((dbtask) =>
            {
                // A failed lookup is only logged and FacilityName keeps its value; on success the
                // value is set on the main thread, since the continuation may run elsewhere.
                if (dbtask.IsFaulted)
                {
                    System.Console.WriteLine("GetClassName: {0}", dbtask.Exception);
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        item.FacilityName = dbtask.Result;
                    });
                }
            });

            editor.Text = item.Comment;

            var editorScrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsClippedToBounds = true,
                Content = editor
            };

            Content = editorScrollView;
            // The change handler is attached after the stored comment is loaded, so that initial
            // load does not count as an edit.
            editor.TextChanged += OnFieldChanged;
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Scrolls to 0,0 without animation on focus and again on unfocus, keeping the top
                // of the editor in view.
                editor.Focused += (s, e) =>
                {
                    try
                    {
                        editorScrollView.ScrollToAsync(0, 0, false);
                    }
                    catch (Exception e1)
                    {
                        System.Console.WriteLine(String.Format("NoteDetails ScrollTo {0}", e1));
                    }
                };
                editor.Unfocused += (s, e) =>
                {
                    try
                    {
                        editorScrollView.ScrollToAsync(0, 0, false);
                    }
                    catch (Exception e1)
                    {
                        System.Console.WriteLine(String.Format("NoteDetails ScrollTo {0}", e1));
                    }
                };
            }
        }

        /// <summary>
        /// Focus is requested every time the page appears, so editing resumes without a tap.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            editor.Focus();
        }

    }
}
