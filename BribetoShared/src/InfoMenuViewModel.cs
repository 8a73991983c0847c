/*
 * Picks the info-menu manager type from a tag and creates it through reflection with the URL path
 * and match tag. The tag "staff" maps to a grouped manager over StaffListItem. Any other tag falls
 * back to InfoMenuManager over SchoolResourceItem.
 */
using Bribeto.Shared.Events;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    class InfoMenuViewModel : BaseViewModel
    {
        public IInfoMenuManager infoMenuManager { get; set; }
        protected readonly Dictionary<string, Type> _managerTypes = new Dictionary<string, Type> {
            { "staff", typeof(GroupedInfoMenuManager<StaffListItem>) },
        };

        public InfoMenuViewModel(string managerTag, string urlPath, string title,
            string match_tag = ".*")
        {
            Title = title;
            if (_managerTypes.ContainsKey(managerTag))
            {
                // Activator.CreateInstance needs a constructor that accepts (string, string), here
                // urlPath then match_tag; if none matches, it throws MissingMethodException.
                infoMenuManager = (IInfoMenuManager)Activator.CreateInstance(_managerTypes[managerTag],
                    urlPath, match_tag);
            }
            else 
            {
                infoMenuManager = (IInfoMenuManager)Activator.CreateInstance(typeof(InfoMenuManager<SchoolResourceItem>),
                    urlPath, match_tag);
            }
        }
    }
}
