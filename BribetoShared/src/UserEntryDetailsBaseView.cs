using System;
using System.Linq;
using ReactiveUI;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    /// <summary>
    /// Base edit form for one entry: the constructor builds the name, class, due date, completed
    /// and notes controls into the shared form layout and fills them from the entry. OnAppearing
    /// fills the class picker in the background and sets the due date. Edits call OnFieldChanged,
    /// which shows the Save button. On save, Validate checks the required fields,
    /// SaveUserEntryFields copies the control values into the entry, and the shared save path
    /// stores it and then sends a change message.
    /// </summary>
    public abstract class UserEntryDetailsBaseView : UserEntryShared
    {
        protected readonly Entry NameEntry;
        protected readonly Label ClassLabel;
        protected readonly Label DateLabel;
        protected readonly DatePicker DueDatePickerEntry;
        protected readonly Label CompletedLabel;
        protected readonly Switch CompletedSwitch;
        protected readonly Picker ClassPicker;


        protected virtual string GetTitle() => "Assignment";

        /// <summary>
        /// Loads the class names and ids into the view model's parallel lists classList and
        /// classIdsList, so index n in one matches index n in the other. If loading fails, the
        /// error is logged and the picker stays as it was.
        /// </summary>
        protected void FillClassPicker() {
            UserEntryViewModel viewModel = ViewModel;
            viewModel.LoadClassList().ContinueWith((task) => {
                if (task.IsFaulted) {
                    Console.WriteLine("FillClassPicker LoadClassList: {0}", task.Exception);
                    return;
                }
                try {
                    // The continuation may run off the UI thread, so the picker is changed on the
                    // main thread.
                    Device.BeginInvokeOnMainThread(() => {
                        // Clearing first keeps a page that appears again from listing each class
                        // twice.
                        if (ClassPicker.Items.Count > 0) {
                            ClassPicker.Items.Clear();
                        }
                        // The index stays -1 unless a class id equals the entry's FacilityId; if
                        // several ids match, the last one wins. For a new entry (_entry set but no
                        // class chosen) nothing is selected, which leaves Validate failing until
                        // the user picks a class.
                        int i = -1;
                        for (int n = 0; n < viewModel.classList.Count; n++) {
                            string item = viewModel.classList[n];
                            ClassPicker.Items.Add(item);
                            if (_entry != null) {
                                if (viewModel.classIdsList[n] == _entry.FacilityId) {
                                    i = n;
                                }
                            }
                        }
                        if (i != -1) {
                            ClassPicker.SelectedIndex = i;
                        }
                    });
                }
                catch (Exception e) {
                    Console.WriteLine("FillClassPicker {0}", e);
                }
            });
        }
        protected override void OnAppearing() {
            base.OnAppearing();
            try {
                FillClassPicker();
                // The date is set here rather than in the constructor, so changes a subclass makes
                // to the entry after the base constructor (as NewUserEntryView does) are shown.
                DueDatePickerEntry.Date = _entry.DueDateLocal;
            }
            catch (Exception) {
                
            }
        }
        public UserEntryDetailsBaseView(UserEntryModel item, UserEntryViewModel ViewModel)
            : base(item, ViewModel) {
            NameEntry = new ClearableEntry {
                Placeholder = "Description",
                Keyboard = Keyboard.Create(KeyboardFlags.All),
                MaxLength = 50
            };

            ClassLabel = new FieldLabel {
                Text = "Class:"
            };

            DateLabel = new FieldLabel {
                Text = "Due Date:"
            };

            // The "D" format shows the long date. The allowed range is twelve months either side
            // of the day the page was built.
            DueDatePickerEntry = new DatePicker {
                Format = "D",
                MinimumDate = DateTime.Today.AddMonths(-12),
                MaximumDate = DateTime.Today.AddMonths(12),
                VerticalOptions = LayoutOptions.Start
            };

            CompletedLabel = new FieldLabel {
                Text = "Completed?"
            };

            CompletedSwitch = new Switch {
                HorizontalOptions = LayoutOptions.Start
            };

            ClassPicker = new Picker {
                Title = "Class"
            };

            if (!string.IsNullOrEmpty(item.Name)) {
                NameEntry.Text = item.Name;
            }
            // Any non-zero Status turns the switch on; 0 leaves it off.
            CompletedSwitch.IsToggled = Convert.ToBoolean(item.Status);
            if (!string.IsNullOrEmpty(item.Comment)) {
                editor.Text = item.Comment;
            }
            // The notes editor is wrapped in a one-pixel padded grey layout, which draws a border
            // around it.
            _formStackLayout.Children.Add(new Label { Text = $"Tap \"{Config.SAVE_LBL}\" when finished.", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) });
            _formStackLayout.Children.Add(NameEntry);
            _formStackLayout.Children.Add(ClassLabel);
            _formStackLayout.Children.Add(ClassPicker);
            _formStackLayout.Children.Add(DateLabel);
            _formStackLayout.Children.Add(DueDatePickerEntry);
            _formStackLayout.Children.Add(CompletedLabel);
            _formStackLayout.Children.Add(CompletedSwitch);
            _formStackLayout.Children.Add(new FieldLabel {
                Text = "Notes:"
            });
            StackLayout stackLayout = new StackLayout {
                Padding = new Thickness(1.0),
                BackgroundColor = Color.FromHex("DDDDDD"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            stackLayout.Children.Add(editor);
            _formStackLayout.Children.Add(stackLayout);
            ScrollView content = new ScrollView {
                Content = _formStackLayout
            };
            Content = content;
            // The handlers are attached only after the controls are filled from the entry, so
            // loading the entry's values does not count as an edit.
            editor.TextChanged += OnFieldChanged;
            NameEntry.TextChanged += OnFieldChanged;
            ClassPicker.SelectedIndexChanged += OnFieldChanged;
            DueDatePickerEntry.DateSelected += OnFieldChanged;
        }

        /// <summary>
        /// Both fields are always checked, so every missing field is highlighted at once. The
        /// highlights are reset first, so a field fixed since the last try loses its yellow.
        /// </summary>
        protected override bool Validate() {
            bool result = true;

            NameEntry.BackgroundColor = Color.Default;
            ClassPicker.BackgroundColor = Color.Default;

            if (NameEntry.Text == null || NameEntry.Text.Length == 0) {
                NameEntry.BackgroundColor = Color.Yellow;
                result = false;
            }

            if (ClassPicker.SelectedIndex == -1) {
                ClassPicker.BackgroundColor = Color.Yellow;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Runs only after Validate has passed, so SelectedIndex is not -1 and indexes both
        /// parallel lists. The class id and the class name are taken from the same index.
        /// </summary>
        protected override void SaveUserEntryFields() {
            var viewModel = ViewModel;

            _entry.DueDateLocal = DueDatePickerEntry.Date;

            _entry.Name = NameEntry.Text;
            _entry.FacilityId = viewModel.classIdsList[ClassPicker.SelectedIndex];
            _entry.FacilityName = viewModel.classList[ClassPicker.SelectedIndex];
            // 1 marks the entry complete and 0 open; the delete path in UserEntryShared uses 2.
            _entry.Status = CompletedSwitch.IsToggled ? 1 : 0;
        }

        protected override void OnSaveToServerComplete() {
            // Sent only after the entry was stored locally, so subscribers elsewhere learn that an
            // entry was added or changed.
            MessageBus.Current.SendMessage(new Events.UserActivityAddChangeEvent());
        }
    }
}
