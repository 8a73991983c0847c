using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Bribeto.Shared
{
    public partial class UserEntryManagerBase<T>
    {
        /// <summary>
        /// Loads the entries kept on the device; the managers of each kind of entry override it.
        /// </summary>
        public virtual Task LoadLocalAsync(bool reload = false)
        {
            return Task.CompletedTask;
        }
    }

    public partial class UserEntryHeaderNameConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
