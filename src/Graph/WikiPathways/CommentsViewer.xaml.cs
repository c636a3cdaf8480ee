/*
 * Shows comments and BIOPAX references through a view model declared in the control's XAML
 * resources. The constructor stores both lists before InitializeComponent. EndInit first adds
 * every comment, then each reference whose item Number is not 0, each one through the dispatcher
 * at Loaded priority. All reference items share one EUtilsClient, which loads an item's abstract
 * when it is expanded, and hyperlinks open with Process.Start. The view model keeps
 * IsEmptyComments in step with the comment list.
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
	/// Interaction logic for CommentsViewer.xaml
	/// </summary>
	public partial class CommentsViewer : UserControl
	{
		private readonly List<Comment> _comments;
		private readonly List<BiopaxReference> _references;
		private CommentsViewerViewModel ViewModel => (CommentsViewerViewModel) Resources["ViewModel"];

		public CommentsViewer(List<Comment> comments, List<BiopaxReference> references)
		{
			// Both lists are set before InitializeComponent so they are ready if EndInit runs
			// during XAML loading.
			this._comments = comments;
			this._references = references;
			InitializeComponent();
		}

		public override void EndInit()
		{
			base.EndInit();
			ShowComments();
			ShowReferences();
		}

		private void ShowReferences()
		{
			foreach (BiopaxReference reference in _references)
			{
				var item = new BiopaxReferenceItem(reference, _client);
				if (item.Number != 0)
					Dispatcher.Invoke(() => { ViewModel.AddReference(item); }, DispatcherPriority.Loaded);
			}
		}

		private void ShowComments()
		{
			foreach (Comment comment in _comments)
			{
				Comment comment1 = comment;
				Dispatcher.Invoke(() => { ViewModel.AddComment(comment1); }, DispatcherPriority.Loaded);
			}
		}

		/// <summary>
		/// Field initializers run before the constructor body, so the client exists by the time
		/// EndInit builds items.
		/// </summary>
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

	public sealed class CommentsViewerViewModel : INotifyPropertyChanged
	{
		public BindingList<Comment> Comments { get; private set; }
		public BindingList<BiopaxReferenceItem> References { get; private set; }

		/// <summary>
		/// Starts false, so IsEmptyComments stays false until a ListChanged event leaves the count
		/// at 0.
		/// </summary>
		private bool _isEmptyComments;

		public bool IsEmptyComments
		{
			get { return _isEmptyComments; }
			set
			{
				// Equal values return early, so PropertyChanged fires only when the flag actually
				// flips.
				if (value.Equals(_isEmptyComments)) return;
				_isEmptyComments = value;
				OnPropertyChanged();
			}
		}

		public CommentsViewerViewModel()
		{
			Comments = new BindingList<Comment>();
			References = new BindingList<BiopaxReferenceItem>();

			// Every add, remove or reset recomputes the flag from the current Count.
			Comments.ListChanged += CommentsOnListChanged;
		}

		private void CommentsOnListChanged(object sender, ListChangedEventArgs listChangedEventArgs)
		{
			IsEmptyComments = Comments.Count == 0;
		}

		public void AddReference(BiopaxReferenceItem reference)
		{
			References.Add(reference);
		}

		public void AddComment(Comment comment)
		{
			Comments.Add(comment);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			var handler = PropertyChanged;
			// The handler is copied first so an unsubscribe between the check and the call can't
			// leave it null.
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
