/*
 * Shows BIOPAX references as items in a view model declared in the control's XAML resources. The
 * constructor stores the references. EndInit wraps each one in a BiopaxReferenceItem that shares
 * one EUtilsClient, leaves out items whose Number is 0, and adds the rest through the dispatcher.
 * Expanding an item loads its abstract asynchronously, and a clicked hyperlink is opened with
 * Process.Start.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using JetBrains.Annotations;
using Pathways.Elements;

namespace TACViewerLibrary.Graph.WikiPathways
{
	/// <summary>
	/// Interaction logic for BiopaxReferencesViewer.xaml
	/// </summary>
	public partial class BiopaxReferencesViewer : UserControl
	{
		private readonly IEnumerable<BiopaxReference> _references;
		/// <summary>
		/// Looks up the instance declared in the XAML resources under the key ViewModel; nothing is
		/// created here.
		/// </summary>
		private BiopaxReferencesViewerViewModel ViewModel => (BiopaxReferencesViewerViewModel) Resources["ViewModel"];

		public BiopaxReferencesViewer(IEnumerable<BiopaxReference> references)
		{
			// Assigned before InitializeComponent so it is already set if EndInit runs while the
			// XAML loads.
			_references = references;
			InitializeComponent();
		}

		public override void EndInit()
		{
			base.EndInit();
			ShowReferences();
		}

		private void ShowReferences()
		{
			foreach (BiopaxReference reference in _references)
			{
				var item = new BiopaxReferenceItem(reference, _client);
				if (item.Number != 0)
					Dispatcher.Invoke(() => { ViewModel.AddItem(item); }, DispatcherPriority.Loaded);
			}
		}

		private readonly EUtilsClient _client = new EUtilsClient();

		private async void Expander_OnExpanded(object sender, RoutedEventArgs e)
		{
			// The sender's DataContext must be a BiopaxReferenceItem, or the cast throws.
			var item = (BiopaxReferenceItem) ((FrameworkElement) sender).DataContext;
			await item.LoadAbstractAsync();
		}

		private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			Process.Start(e.Uri.AbsoluteUri);
		}
	}

	public class BiopaxReferencesViewerViewModel
	{
		public BindingList<BiopaxReferenceItem> Items { get; private set; }

		public BiopaxReferencesViewerViewModel()
		{
			Items = new BindingList<BiopaxReferenceItem>();
		}

		public void AddItem(BiopaxReferenceItem item)
		{
			Items.Add(item);
		}
	}
}
