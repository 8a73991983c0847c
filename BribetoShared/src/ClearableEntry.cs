/*
 * Declares an entry control that adds nothing to the Entry it extends.
 */
using Xamarin.Forms;


namespace Bribeto.Shared 
{ 
    public class ClearableEntry: Entry
    { 
        public ClearableEntry()
        {
        }        
    }
}
