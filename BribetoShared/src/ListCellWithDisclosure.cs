/*
 * Text cell subclass that adds nothing to TextCell.
 */
using Xamarin.Forms;

namespace Bribeto.Shared
{
    class ListCellWithDisclosure : TextCell
    {
        public ListCellWithDisclosure() : base()
        {
        }
    }
}
