/*
 * Holds the state and save flow shared by entry edit pages. The constructor sets the view model as
 * the binding context and creates the Save button, the notes editor and a busy indicator at the
 * top of the form. The Save button is shown only after the first edit. Saving validates, copies
 * the fields into _entry, and sends it to the server; when an id comes back, it stores the entry
 * locally and notifies subclasses. Delete skips validation and field copying and saves the entry
 * with Status 2.
 */
using ReactiveUI;
using System;
using System.Reactive;
using System.Threading.Tasks;
using Xamarin.Forms;

using System.Runtime.CompilerServices;
using Bribeto.SharedResources;


namespace Bribeto.Shared
{
    public abstract class UserEntryShared : BaseView
    {
        protected UserEntryModel _entry;
        /// <summary>
        /// Static, so it holds the most recent unsaved new entry across pages until a local save
        /// clears it.
        /// </summary>
        protected static UserEntryModel _newEntry;
        protected readonly ToolbarItem _saveBtn;
        protected readonly Editor editor;
        protected StackLayout _formStackLayout;
        protected Page _notesTab;
        protected bool _needsSave;
        protected abstract string GetSubcls();

        public UserEntryShared(UserEntryModel item, UserEntryViewModel viewModel) {
            _saveBtn = new ToolbarItem {
                Text = Config.SAVE_LBL, Priority = 0
            };
            editor = new Editor {
                Keyboard = Keyboard.Create(KeyboardFlags.All),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                MaxLength = 10000
            };
            IconImageSource = "homework.png";
            BindingContext = viewModel;
            _entry = item;

            _saveBtn.Clicked += SaveUserEntry;
            _formStackLayout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(8.0, 8.0, 8.0, 8.0)
            };
            ActivityIndicator activityIndicator = new ActivityIndicator {
                Color = Config.COLOR_THEME
            };
            activityIndicator.IsEnabled = true;
            // The bindings resolve against the view model's IsBusy, which SaveImplAsync sets while
            // a save runs.
            activityIndicator.SetBinding(IsVisibleProperty, "IsBusy");
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            _formStackLayout.Children.Add(activityIndicator);
        }

        protected UserEntryViewModel ViewModel => BindingContext as UserEntryViewModel;

        protected static UserEntryModel GetNewEntry() {
            _newEntry = new UserEntryModel();
            return _newEntry;
        }

		protected void OnFieldChanged(object sender, object e) {
			// The _needsSave flag adds the toolbar button only once, however many edits follow.
			// The IsVisible check ignores changes made while the page is hidden.
			if (IsVisible && !_needsSave) {
				_needsSave = true;
				ToolbarItems.Add(_saveBtn);
			}
		}

        protected virtual async void DeleteBtn_Clicked(object sender, EventArgs e) {
            if (await DisplayAlert(App.Xlate("Assignment"), "Delete?", AppResources.OK, AppResources.Cancel)) {
                _entry.Status = 2;
                TaskUtilities.FireAndForgetSafeAsync(SaveImplAsync());
            }
        }

        protected virtual bool Validate() {
            return true;
        }

        protected virtual void SaveUserEntryFields() {
        }

		protected virtual void OnSaveToServerComplete() {
			// extend this handler
		}

		protected void SaveUserEntry(object sender, EventArgs e) {
 			SaveUserEntry(false);
		}

		protected void SaveUserEntry(bool delete = false) {

			if (!Validate()) {
				return;
			}

			_entry.subcls = GetSubcls();
			// An id of 0 is turned into null, so an entry that was never saved carries no id.
			_entry.Sid = _entry.Sid == 0 ? (long?)null : _entry.Sid;
			_entry.Comment = editor.Text;
			SaveUserEntryFields();
			TaskUtilities.FireAndForgetSafeAsync(SaveImplAsync());
		}

		/// <summary>
		/// Marks the view model busy and disables the page while saving. If the server returns no
		/// id, the local save is skipped, but the page is still popped. If an exception is thrown,
		/// an alert shows the message and the page stays open so the user can try again. Either
		/// way, the busy state and the enabled state are restored at the end.
		/// </summary>
		protected async Task SaveImplAsync() {
			var viewModel = ViewModel;
			viewModel.IsBusy = true;
			IsEnabled = false;
			try {
                long? sid = await viewModel.SaveToServer(_entry);
                if (sid != null) {
					_entry.Sid = (long)sid;
					await SaveItemAsync();
				}
				TaskUtilities.FireAndForgetSafeAsync(PopAsync());
			}
			catch (Exception ex) {
				Console.WriteLine("SaveImpl.SaveItemAsync: {0}", ex);
				viewModel.IsBusy = false;
				await DisplayAlert(App.Xlate("Assignment"), ex.Message, AppResources.OK);
			}
			viewModel.IsBusy = false;
			IsEnabled = true;
		}

		/// <summary>
		/// Clearing _newEntry only after a successful local store keeps a failed save from dropping
		/// the pending new entry.
		/// </summary>
		protected async Task SaveItemAsync() {
			var viewModel = ViewModel;
            await viewModel.SaveItemAsync(_entry);
            _newEntry = null;
			OnSaveToServerComplete();
		}
    }
}
