/*
 * Exposes a replaceable sequence as a bindable collection. PropertyIsEmpty raises a change event
 * for IsEmpty only when its value flips. ProxyList wraps a target sequence that is swapped as a
 * whole. Each assignment to TargetList raises a Reset collection change and then recomputes
 * IsEmpty, so bound lists redraw from scratch rather than item by item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;


namespace Bribeto.Shared
{
	public class PropertyIsEmpty : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		bool _IsEmpty = true;
		public bool IsEmpty
		{
			get { return _IsEmpty; }
			set
			{
				if (value != _IsEmpty)
				{
					_IsEmpty = value;
					if (PropertyChanged != null)
						PropertyChanged(this, new PropertyChangedEventArgs("IsEmpty"));
				}
			}
		}
	}

	public class ProxyList<T> : PropertyIsEmpty, IEnumerable, INotifyCollectionChanged
	{
		protected IEnumerable<T> targetList;
		protected readonly IEnumerable<T> emptyList = new List<T>();

		public ProxyList() : base()
		{
			targetList = emptyList;
		}

		public IEnumerable<T> TargetList
		{
			get
			{
				return targetList;
			}
			set
			{
				// When T implements IEquatable of InfoMenu or of itself, assigning a sequence with
				// equal elements in the same order returns early, so no Reset fires.
				if (typeof(IEquatable<InfoMenu>).IsAssignableFrom(typeof(T)) || typeof(IEquatable<T>).IsAssignableFrom(typeof(T)))
				{
					if (targetList.SequenceEqual(value))
						return;
				}
				targetList = value;
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                IsEmpty = targetList.IsNullOrEmpty ();
			}
		}
		public IEnumerable<T> GetList()
		{
			return targetList;
		}

		public bool HasTargetList()
		{
			// A reference comparison with the shared empty placeholder tells whether some other
			// sequence has replaced it.
			return targetList != emptyList;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return targetList.GetEnumerator();
		}

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		protected void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
		{
			try
			{
				if (CollectionChanged != null)
					this.CollectionChanged(this, args);
			}
			catch (Exception ee)
			{
				Console.WriteLine("OnCollectionChanged: {0}", ee.Message);
			}
		}
		public int Count
		{
			get
			{
			    if (targetList == null) return 0;

			    // Other sequences than List<T> are counted by enumerating them.
			    if (!(targetList is List<T> list)) return targetList.Count();

			    return list.Count;
			}
		}
	}
}
