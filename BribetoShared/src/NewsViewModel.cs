/*
 * Exposes to the UI a busy flag, a status text and the message to open (LaunchMsg), and reloads
 * news through the shared NewsManager. Reloads are triggered by DoLoadItems, by user changes and
 * by push events, and each push event also shows a toast. When NewsManager reports completion, the
 * status is copied. If the app was launched for a message id that is now loaded, that message is
 * selected and the pending id is cleared. OpenNewsEvent messages select a message directly.
 */
using System;
using Xamarin.Forms;
using System.Net.Http;
using System.Threading.Tasks;
using System.Reactive.Linq;
using ReactiveUI;
using Splat;
using Newtonsoft.Json;
using Bribeto.Shared.Events;

namespace Bribeto.Shared
{
    public class NewsViewModel : ReactiveObject
    {
        public bool IsBusy { get {return _IsBusy;} set { this.RaiseAndSetIfChanged(ref _IsBusy, value); } }
        public string Status { get { return _status; } set { this.RaiseAndSetIfChanged (ref _status, value); } }
        public NewsModel LaunchMsg { get { return _launchMsg; } set { this.RaiseAndSetIfChanged(ref _launchMsg, value); } }

        private bool _IsBusy;
        private string _status = "";
        private NewsModel _launchMsg;

        public NewsViewModel() : base()
        {
            DoLoadItems = ReactiveCommand.Create(async () => { 
                await DoLoadItemsImpl(); 
            });

			// The handler runs on the main thread because Status and LaunchMsg feed bindings,
			// while the event is raised on whatever thread GetData finished on.
			NewsManager.Instance.LoadingComplete += (sender, e) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
                    Status = e.Status;
                    // The launch id is cleared only once its message is found, so an id not yet in
                    // the list is tried again after the next completed load.
                    if (ShowNewsItem(App.Instance.LaunchMsgId)) 
                    {
                        App.Instance.LaunchMsgId = null;
                    }
				});
			};

			// Setup handling for user change - login/logout
			MessageBus.Current.Listen<UserChangedEvent>().Subscribe(UserChangeEventHandler);

			MessageBus.Current.Listen<PushEvent>()
							  .ObserveOn(RxApp.MainThreadScheduler)
							  .ForEachAsync(sender => { PushEventHandler(sender); });

			MessageBus.Current.Listen<OpenNewsEvent>()
							  .ObserveOn(RxApp.MainThreadScheduler)
							  .ForEachAsync(sender => { 
                                  ShowNewsItem(sender.MsgId); 
                              });
		}

        /// <summary>
        /// LaunchMsg is assigned even when the lookup fails, so an unknown id sets it to null; the
        /// method returns true only on a hit.
        /// </summary>
        protected bool ShowNewsItem(long? msgId)
        {
            if (msgId != null)
            {
                LaunchMsg = NewsManager.Instance.GetItem((long)msgId);
                if (LaunchMsg != null)
                {
                    return true;
                }
            }
            return false;
        }

		public ReactiveCommand<System.Reactive.Unit, Task> DoLoadItems { get; protected set; }

        protected async Task DoLoadItemsImpl()
        {
			try
            {
                System.Console.WriteLine("NewsViewModel.DoLoadItemsImpl");
                IsBusy = true;
				await NewsManager.Instance.GetData();
                IsBusy = false;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("NewsViewModel.LoadItems " + e.GetBaseException().Message);
            }
        }

		public void UserChangeEventHandler(Object sender)
		{
			try
			{
				// The reload is posted to the main thread so that the IsBusy changes are raised
				// there.
				Device.BeginInvokeOnMainThread(async () => {
                    await DoLoadItemsImpl();
                });
			}
			catch (Exception e)
			{
				System.Console.WriteLine("EXCEPTION in NewsViewModel.UserChangeEventHandler: {0}", e.Message);
			}
		}

		public void PushEventHandler(Object sender)
		{
			try
            {
                // The title and message of the push event are shown as a toast, then the list
                // reloads without being awaited, and a failure is only logged.
                PushEvent evt = sender as PushEvent;
                var toast = new Toaster();
                toast.Notify(title: evt.Title, description: evt.Message);
                DoLoadItemsImpl().ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        System.Console.WriteLine("PushEventHandler DoLoadItemsImpl: {0}", task.Exception.GetBaseException().Message);
                    }
                });
			}
			catch (Exception e)
			{
				System.Console.WriteLine("EXCEPTION in NewsViewModel.AlertEventHandler: {0}", e.Message);
			}
		}
    }
}
