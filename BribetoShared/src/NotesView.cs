/*
 * Sets up the shared user-entry screen for notes: an ungrouped list bound to a NotesViewModel for
 * an optional facility, note-specific pages for creating and viewing entries, and the "notes"
 * instruction text.
 */
using Xamarin.Forms;
using System.Net.Http;
using ReactiveUI;
using System.Net.Http.Headers;
using Plugin.Calendars;
using Plugin.Share;

namespace Bribeto.Shared
{
    public class NotesView : UserEntryView
    {
        public NotesView(long? facilityId = null) : base()
        {
            _grouped = false;

            BindingContext = new NotesViewModel(facilityId);

            Init();
        }

        protected override Page GetNewEntryView()
        {
            // The new-note page and the details page receive the same _viewModel as this list.
            return new NewNoteView(_viewModel);
        }

        protected override Page GetEntryDetailsView(UserEntryModel entry)
        {
            return new NoteDetailsView(entry, _viewModel);
        }

        protected override string GetInstructionText()
        {
            return GetInstructionText("notes");
        }
    }
}
