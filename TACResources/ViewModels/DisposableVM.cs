using System;

namespace TACResources.ViewModels
{
	/// <summary>
	/// View model that releases its resources once: Dispose runs OnDispose the first time only.
	/// Disposed turns true after OnDispose returns, so overrides may still test it while releasing.
	/// </summary>
	public class DisposableVM : BaseVM, IDisposable
	{
		public bool Disposed { get; private set; }

		public void Dispose()
		{
			if (Disposed)
				return;
			OnDispose();
			Disposed = true;
		}

		/// <summary>
		/// Releases what the view model holds; overrides call base.OnDispose().
		/// </summary>
		protected virtual void OnDispose()
		{
		}
	}
}
