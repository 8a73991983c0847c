/*
 * Toolbar item with a bindable IsVisible property. Changing it adds the item to, or removes it
 * from, its parent page's ToolbarItems, because a plain ToolbarItem has no visibility of its own.
 * List changes are queued to the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bribeto.Shared
{
    public class BindableToolbarItem : ToolbarItem
    {
        /// <summary>
        /// Defaults to true, matching an item that starts in the toolbar. Binding is two-way.
        /// </summary>
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(
            propertyName: "IsVisible",
            returnType: typeof(bool),
            declaringType: typeof(BindableToolbarItem),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay,
            validateValue: null,
            propertyChanged: OnIsVisibleChanged
        );

        public bool IsVisible
        {
            set { SetValue(IsVisibleProperty, value); }
            get { return (bool)GetValue(IsVisibleProperty); }
        }

        private static void OnIsVisibleChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var item = bindable as BindableToolbarItem;

            // Before the item has a parent page nothing happens. A value set early only takes
            // effect when it changes again after the item is attached.
            if (item?.Parent == null) return;

            var toolbarItems = (item?.Parent as Page)?.ToolbarItems;
            if (toolbarItems == null) { 
                System.Console.WriteLine("BindableToolbarItem can't find ToolbarItems");
                return;
            }

            // The Contains checks prevent a duplicate add and a removal of an item that is not
            // present.
            if ((bool)newvalue && !toolbarItems.Contains(item))
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(
                    () => { toolbarItems.Add(item); }
                );
                return;
            }
            if (!(bool)newvalue && toolbarItems.Contains(item))
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(
                    () => { toolbarItems.Remove(item); }
                );
            }
        }
    }
}
