/*
 * Opens an existing note for editing, titled with its local creation date; GetSubcls returns "N"
 * and GetTitle returns "Note", both overridable.
 */
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class NoteDetailsView : NoteDetailsBaseView
    {
        protected override string GetSubcls()
        {
            return "N";
        }

        protected virtual string GetTitle()
        {
            return "Note";
        }

        public NoteDetailsView(UserEntryModel item, UserEntryViewModel viewModel) : base(item, viewModel)
        {
            Title = _entry.CreatedDateLocal.ToShortDateString();
        }
    }

}
