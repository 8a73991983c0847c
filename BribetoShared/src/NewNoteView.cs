/*
 * Creates a note page from a fresh entry. It titles the page with the entry's local creation date,
 * names the entry "Notes" followed by that date, and copies the notes manager's facility id when
 * one is set.
 */
using System;

using Xamarin.Forms;

namespace Bribeto.Shared
{
	public class NewNoteView : NoteDetailsBaseView
	{
		public NewNoteView (UserEntryViewModel viewModel) : base( UserEntryShared.GetNewEntry(), viewModel )
		{
			Title = _entry.CreatedDateLocal.ToShortDateString ();
			_entry.Name = String.Format ("{0} {1}", "Notes", Title);

            if (((NotesManager)viewModel.userEntryManager).FacilityId != null)
                _entry.FacilityId = ((NotesManager)viewModel.userEntryManager).FacilityId.Value;
		}

        protected override string GetSubcls()
        {
            return "N";
        }
    }
}
