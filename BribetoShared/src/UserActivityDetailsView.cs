/*
 * The form edits one user activity: a required subject, a start date and time, and notes. The two
 * constructors differ only in title; the second starts from GetNewEntry(). The overrides give the
 * base class its parts of a save: the subclass code "U", the fields to copy into _entry, the check
 * to run, and a message to publish after the server save.
 */
using NodaTime;
using ReactiveUI;
using Xamarin.Forms;

using Bribeto.Shared.Events;
using Bribeto.SharedResources;


namespace Bribeto.Shared
{
	public class UserActivityDetailsView : UserEntryShared
	{
		protected Entry _subjectEntry;
		protected DateTimeControl _startTimeEntry;

		public UserActivityDetailsView(UserEntryModel userEntry, UserEntryViewModel viewModel) : base(userEntry, viewModel)
		{
			Title = "Event";
			Init();
		}

		public UserActivityDetailsView(UserEntryViewModel viewModel) : base(GetNewEntry(), viewModel)
		{
			Title = "New Event";
			Init();
		}

		protected void Init()
		{

			// Focus returns to the subject each time the page appears, not only on first show.
			Appearing += (sender, e) => _subjectEntry.Focus();

			StackLayout stackLayout = new StackLayout {
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness (8, 8, 8, 8)
			};

			_subjectEntry = new Entry {
				Keyboard = Keyboard.Default,
				Placeholder = "Event",
				VerticalOptions = LayoutOptions.Start,
				Text = _entry.Name
			};
			stackLayout.Children.Add (_subjectEntry);

			_startTimeEntry = new DateTimeControl {
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			stackLayout.Children.Add (_startTimeEntry);
			_startTimeEntry.Value = _entry.DueDateLocal;

			// Notes

			Label notesLabel = new Label {
				Text = "Notes:"
			};
			stackLayout.Children.Add(notesLabel);
			stackLayout.Children.Add(editor);
			editor.Text = _entry.Comment;
			editor.HeightRequest = 500;

			_formStackLayout.Children.Add(stackLayout);

			var scrollView = new ScrollView {
				Content = _formStackLayout
			};
			
			Content = scrollView;

			// The handlers are attached only after the fields hold the entry's values, so loading
			// the form does not call OnFieldChanged.
			_subjectEntry.TextChanged += OnFieldChanged;
			_startTimeEntry.DatePicker.DateSelected += OnFieldChanged;
            // PropertyChanged fires for any property of the time picker, not just its time.
            _startTimeEntry.TimePicker.PropertyChanged += OnFieldChanged;
        }

		protected override string GetSubcls() => "U";

		protected override void SaveUserEntryFields() {
			_entry.Name = _subjectEntry.Text;
			_entry.DueDateLocal = _startTimeEntry.Value;
		}

        protected override bool Validate() {
			bool valid = true;
			// The colour is reset on every call, so a subject the user has filled in loses its
			// earlier yellow mark.
			_subjectEntry.BackgroundColor = Color.Default;

            // Only a null or empty subject fails; a subject of just " " has length 1 and passes.
            if (_subjectEntry.Text == null || _subjectEntry.Text.Length < 1) {
				_subjectEntry.BackgroundColor = Color.Yellow;
				valid = false;
			}

			return valid;
		}

		protected override void OnSaveToServerComplete() {
			// Views listening on MessageBus.Current for UserActivityAddChangeEvent are told that
			// an activity was added or changed.
			MessageBus.Current.SendMessage(new UserActivityAddChangeEvent());
		}
	}
}
