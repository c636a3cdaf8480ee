/*
 * Event data holding an array of selected genes as strings; the array passed in is the one
 * returned.
 */
using System;


namespace TACViewerLibrary.Graph.WikiPathways
{
	public class GenesSelectionEventArgs : EventArgs
	{
		private readonly string[] _selectedGenes;

		public string[] SelectedGenes
		{
			get { return _selectedGenes; }
		}

		public GenesSelectionEventArgs(string[] selectedGenes)
		{
			_selectedGenes = selectedGenes;
		}
	}
}
