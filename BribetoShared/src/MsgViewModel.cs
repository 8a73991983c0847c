/*
 * Shared view model for the message list, reached through the lazily created Instance. The
 * constructor wires all the inputs. A load command and user-change events run DoLoadItemsImpl,
 * which toggles IsBusy around MsgManager's fetch. When the manager reports that loading is
 * complete, Status is updated on the main thread and any pending launch message is opened. Push
 * events show a toast and reload. Open-news events push a detail page for the given message id.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using System.Reactive.Linq;
using ReactiveUI;
using Xamarin.Forms;
using Bribeto.Shared.Events;
using System.Reactive.Disposables;

namespace Bribeto.Shared
{
    public class MsgViewModel : ReactiveObject
    {
        bool _IsBusy = false;
        public bool IsBusy
        {
            get => _IsBusy;
            set => this.RaiseAndSetIfChanged(ref _IsBusy, value);
        }
        string _status = "";
        public string Status
        {
            get => _status;
            set => this.RaiseAndSetIfChanged(ref _status, value);
        }
        MsgModel _launchMsg;
        public MsgModel LaunchMsg
        {
            get => _launchMsg;
            set => this.RaiseAndSetIfChanged(ref _launchMsg, value);
        }
        static MsgViewModel _instance;
        public static MsgViewModel Instance 
        {
            get
            {
                // Created on first access and then reused; the constructor is protected so
                // instances come only from here.
                _instance = _instance == null ? new MsgViewModel() : _instance;
                return _instance;
            }
        }
        protected MsgViewModel()
        {
            DoLoadItems = ReactiveCommand.Create<Task>(async () => await DoLoadItemsImpl());

            MsgManager.Instance.LoadingComplete += (object sender, NewsLoadedEventArgs e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Status = e.Status;
                    // LaunchMsgId is cleared only when the message was found and shown, so a
                    // pending id is tried again after each later load.
                    if (ShowNewsItem(App.Instance.LaunchMsgId))
                        App.Instance.LaunchMsgId = null;
                });
            };
            // This subscription does not observe on the main thread, which is why the handler
            // itself marshals the reload with BeginInvokeOnMainThread.
            MessageBus.Current.Listen<UserChangedEvent>().Subscribe(UserChangeEventHandler);
            MessageBus.Current.Listen<PushEvent>()
                 .ObserveOn(RxApp.MainThreadScheduler)
                 .ForEachAsync((sender) => { PushEventHandler(sender); });
            MessageBus.Current.Listen<OpenNewsEvent>()
                 .ObserveOn(RxApp.MainThreadScheduler)
                 .ForEachAsync((sender) => { ShowNewsItem(sender.MsgId); });
        }
        /// <summary>
        /// Returns false for a null id or an id the manager cannot find; otherwise it sets
        /// LaunchMsg, pushes its detail page and returns true.
        /// </summary>
        protected bool ShowNewsItem(long? msgId)
        {
            if (msgId != null)
            {
                LaunchMsg = MsgManager.Instance.GetItem((long)msgId);
                if(LaunchMsg != null)
                {
                    App.Navigation.PushAsync(new MsgDetailView(LaunchMsg));
                    return true;
                }
            }
            return false;
        }
        //Returns a Task containing a task
        public ReactiveCommand<Unit, Task> DoLoadItems { get; protected set; }
        // Return type is a task so that this gets done Async
        protected async Task DoLoadItemsImpl()
        {
            // IsBusy is reset on both the success path and the failure path, so a failed load does
            // not leave bound rows disabled; exceptions are logged and not rethrown.
            try
            {
                Console.WriteLine("NewsViewModel.DoLoadItemsImpl");
                IsBusy = true;
                await MsgManager.Instance.GetData();
                IsBusy = false;
            }
            catch (Exception e)
            {
                Console.WriteLine ("NewsViewModel.LoadItems " + e.GetBaseException().Message);
                IsBusy = false;
            }
        }
        public void UserChangeEventHandler(object sender)
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () => await DoLoadItemsImpl());
            }
            catch (Exception e)
            {
                Console.WriteLine ("EXCEPTION in NewsViewModel.UserChangeEventHandler: {0}", e.Message);
            }
        }
        public void PushEventHandler(object sender)
        {
            try
            {
                var e = sender as PushEvent;
                // A toast is shown only for a non-empty message and lasts 3 seconds; the reload
                // runs either way.
                if (e.Message != "")
                {
                    new Toaster().Notify(e.Title, e.Message, TimeSpan.FromSeconds(3), null, false);
                }
                // Not awaited; the continuation only logs a fault reported by the load task.
                DoLoadItemsImpl().ContinueWith((task) =>
                {
                    if (task.IsFaulted)
                        Console.WriteLine("PushEventHandler DoLoadItemsImpl: " + task.Exception.GetBaseException().Message);
                });
            }
            catch (Exception e)
            {
                Console.WriteLine ("EXCEPTION in NewsViewModel.AlertEventHandler: {0}", e.Message);
            }
        }
    }
}
