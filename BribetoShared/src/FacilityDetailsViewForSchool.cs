/*
 * Adds no behavior of its own, passing the facility and view model straight to
 * FacilityDetailsView.
 */
using Bribeto.Shared;

namespace Bribeto.Shared
{
    public class FacilityDetailsViewForSchool : FacilityDetailsView
    {
        public FacilityDetailsViewForSchool(FacilityModel facility, SubscribedViewModel viewModel) : base(facility, viewModel)
        {
        }
    }
}
