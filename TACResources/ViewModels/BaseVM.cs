using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TACResources.ViewModels
{
	/// <summary>
	/// Base of every view model: raises PropertyChanged for the views bound to it.
	/// </summary>
	public class BaseVM : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged for the calling property (or the given name).
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Raises PropertyChanged once for each name, in order.
		/// </summary>
		protected void OnPropertyChanged(params string[] propertyNames)
		{
			foreach (string name in propertyNames)
				OnPropertyChanged(name);
		}

		/// <summary>
		/// Stores the value and raises PropertyChanged when it differs from the field; returns whether it changed.
		/// </summary>
		protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}
	}
}
