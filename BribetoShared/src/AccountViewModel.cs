/*
 * View model that only holds an AccountManager reference, which callers assign; the constructor
 * sets nothing up.
 */
using System.Net.Http;
using Bribeto.Shared.Events;
using Newtonsoft.Json;
using ReactiveUI;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class AccountViewModel : BaseViewModel
    {
        public AccountManager accountManager { get; set; }

        public AccountViewModel()
        {
        }

    }
}
