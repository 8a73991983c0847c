/*
 * Base state for facility views: a manager and its proxy list.
 */
namespace Bribeto.Shared
{
    public class FacilityViewModel : BaseViewModel
    {
        protected FacilityManager facilityManager;

        public FacilityModelProxyList FacilityModelProxyList
        { get; set; }

    }
}
