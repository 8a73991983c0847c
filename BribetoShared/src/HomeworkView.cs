/*
 * Shows the assignments list page: it sets a HomeworkViewModel as the binding context before Init
 * builds the list, and supplies the instruction text shown while the list is empty.
 */
namespace Bribeto.Shared {

	public class HomeworkView : UserEntryView
	{
		public HomeworkView() {
			BindingContext = new HomeworkViewModel();
			Init();
		}

		protected override string GetInstructionText() {
			return $"Tap \"+\" to add an {App.Xlate("assignment")}.\n\n" + 
				   $"You'll be able to view your {App.Xlate("assignments")} from all your devices.\n\n" +
				   "You'll receive reminder notifications when the due date is reached, until you set the " +
				   $"{App.Xlate("assignment")} as complete.\n";
		}
	}
}
