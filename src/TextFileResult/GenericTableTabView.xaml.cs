using System.Windows.Controls;

namespace TACViewerLibrary.TextFileResult
{
	/// <summary>
	/// View of a plain table tab of a text result.
	/// </summary>
	public partial class GenericTableTabView : UserControl
	{
		public GenericTableTabView()
		{
			InitializeComponent();
		}
	}
}
