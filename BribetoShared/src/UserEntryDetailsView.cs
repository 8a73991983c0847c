/*
 * Provides the create and edit pages for entries. Both tag saved entries with the subclass code
 * "H". The create page starts from a fresh model, while the edit page works on an existing item
 * and adds a Delete button at the end of the form.
 */
namespace Bribeto.Shared
{
    public class NewUserEntryView : UserEntryDetailsBaseView
    {
        protected override string GetSubcls() => "H";
        public NewUserEntryView(UserEntryViewModel viewModel)
            : base(GetNewEntry(), viewModel) {
            Title = $"New {GetTitle()}";
            // This runs after the base constructor, but OnAppearing reads the date into the picker
            // later, so the new entry shows a due date one day after the model's default.
            _entry.DueDateUtc = _entry.DueDateUtc.AddDays(1.0);
        }
    }

    public class UserEntryDetailsView : UserEntryDetailsBaseView
    {
        protected override string GetSubcls() => "H";

        public UserEntryDetailsView(UserEntryModel item, UserEntryViewModel viewModel)
            : base(item, viewModel) {
            Title = GetTitle();

            var deleteBtn = new Xamarin.Forms.Button {
                Text = "Delete",
                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center
            };
            deleteBtn.Clicked += DeleteBtn_Clicked;

            // Added last, so the button sits below the notes editor.
            _formStackLayout.Children.Add(deleteBtn);
        }
    }
}
