using System;
using System.Collections.Generic;

namespace TACResources
{
	/// <summary>
	/// Observable value shared between view models: setting a different value raises PropertyChanged.
	/// </summary>
	public class ViewProperty<T>
	{
		private T _property;

		public event Action PropertyChanged;

		public ViewProperty(T initialValue)
		{
			_property = initialValue;
		}

		public T Property
		{
			get { return _property; }
			set
			{
				if (EqualityComparer<T>.Default.Equals(_property, value))
					return;
				_property = value;
				PropertyChanged?.Invoke();
			}
		}
	}
}
