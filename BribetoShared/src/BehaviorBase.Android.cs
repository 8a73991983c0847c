/*
 * Base class for behaviors that remembers the object it is attached to. It keeps the behavior's
 * BindingContext equal to that object's, so bindings on the behavior resolve against the same
 * data. Attaching copies the current context and subscribes to its changes, and detaching
 * unsubscribes and clears the reference.
 */
using System;

using Android.Text.Method;
using Android.Text;

using Android.Runtime;
using Android.Content;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Font = Xamarin.Forms.Font;
using Android.Text.Style;
using Xamarin.Forms.Platform.Android;

namespace Bribeto.Shared
{
	public class BehaviorBase<T> : Behavior<T> where T : BindableObject
	{
		public T AssociatedObject { get; private set; }

		protected override void OnAttachedTo(T bindable)
		{
			base.OnAttachedTo(bindable);
			AssociatedObject = bindable;

			// A null context is not copied, so the behavior keeps its own context until the object
			// gets one.
			if (bindable.BindingContext != null) {
				BindingContext = bindable.BindingContext;
			}

			bindable.BindingContextChanged += OnBindingContextChanged;
		}

		protected override void OnDetachingFrom(T bindable)
		{
			base.OnDetachingFrom(bindable);
			bindable.BindingContextChanged -= OnBindingContextChanged;
			AssociatedObject = null;
		}

		void OnBindingContextChanged(object sender, EventArgs e)
		{
			OnBindingContextChanged();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			BindingContext = AssociatedObject.BindingContext;
		}
	}
}
