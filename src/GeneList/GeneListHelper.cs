/*
 * Runs the dialogs for naming, picking and editing the saved gene lists of a TACResult.
 * GetNewGeneListName asks for a name and, when a list with that name already exists, asks whether
 * to override it and deletes the old list before returning. SelectGeneList and
 * AddOrRemoveSelectionFromGeneList show a combo box of saved list names, open it on the name
 * stored under the "LastModifed_GeneList" setting, and write the chosen name back to that setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TACResources;
using TACResources.Table;
using TACResources.ViewModels;
using TACLibrary;
using TACLibrary.Config;
using TACLibrary.GeneList;

namespace TACViewerLibrary.GeneList
{
	public static class GeneListHelper
	{
		/// <summary>
		/// Returns true with name set only when the user confirms a nonblank name. On cancel, blank
		/// text or a declined override it returns false and name stays null.
		/// </summary>
		public static bool GetNewGeneListName(TACResult tacResult, out string name)
		{
			name = null;
			using (InputBoxDialogVM dialog = new InputBoxDialogVM("Save Gene List", "Enter a name", null, StringComparison.OrdinalIgnoreCase))
			{
				if (dialog.ShowDialog() != true || string.IsNullOrWhiteSpace(dialog.Text))
					return false;

				// The lookup ignores case, so "Kinases" and "kinases" count as the same list.
				var existing = tacResult.GeneListManager.FindGeneList(dialog.Text, StringComparison.OrdinalIgnoreCase);
				if (existing != null)
				{
					if (DialogService.Instance.ShowMessage(string.Format("The gene list \"{0}\" already exists. Do you want to override?", dialog.Text), "Save Gene List", DialogButton.YesNo) != true)
						return false;

					// The old list is deleted here, before the caller has saved anything under the
					// name.
					tacResult.GeneListManager.DeleteGeneList(existing.Info.Name);
				}

				name = dialog.Text;
				return !string.IsNullOrWhiteSpace(name);
			}
		}

		/// <summary>
		/// Returns null when no lists are saved or the dialog is cancelled; otherwise returns the
		/// saved list whose name matches the chosen text.
		/// </summary>
		public static TACResultGeneList SelectGeneList(TACResult tacResult, ViewerSetting settings, string title)
		{
			var geneLists = tacResult.GeneListManager.SavedGeneLists.ToArray();
			if (geneLists.Length == 0)
			{
				DialogService.Instance.ShowMessage("There are no gene list saved.");
				return null;
			}

			var initialGl = settings.Get<string>("LastModifed_GeneList");
			using (ComboBoxDialogVM dialog = new ComboBoxDialogVM(title, "Select Gene List", false, geneLists.Select(g => g.Info.Name).ToList(), initialGl, StringComparison.Ordinal))
			{
				if (dialog.ShowDialog() == true)
				{
					// Stored before the lookup, so the next dialog opens on this name.
					settings.Set("LastModifed_GeneList", dialog.Text);
					// This match is exact and case-sensitive, unlike the case-insensitive lookups
					// in the other two methods.
					return geneLists.FirstOrDefault(g => g.Info.Name == dialog.Text);
				}
			}
			return null;
		}

		/// <summary>
		/// When adding to a name with no list, a new list is created from the rows. For example,
		/// rows 3 and 7 added to "Kinases" give a new list with ids [3, 7]. When removing from a
		/// name with no list, nothing changes.
		/// </summary>
		public static void AddOrRemoveSelectionFromGeneList(bool remove, IEnumerable<RowVM> selectedRows, TACResult tacResult, ViewerSetting settings)
		{
			if (selectedRows.Count() == 0)
			{
				DialogService.Instance.ShowMessage("There are no rows selected in table.");
				return;
			}

			string title = remove ? "Remove from Gene List" : "Add to Gene List";
			var initialGl = settings.Get<string>("LastModifed_GeneList");

			string geneListName;
			using (var dialog = new ComboBoxDialogVM(title, "Gene List Name", !remove, tacResult.GeneListManager.SavedGeneLists.Select(g => g.Info.Name).ToList(), initialGl, StringComparison.OrdinalIgnoreCase))
			{
				if (dialog.ShowDialog() != true)
					return;

				geneListName = dialog.Text;
				if (string.IsNullOrWhiteSpace(geneListName))
					return;
			}

			using (DialogService.Instance.Begin(false))
			{
				// The ids are the rows' RowIndex values.
				int[] ids = selectedRows.Select(r => r.RowIndex).ToArray();
				// Case-insensitive, so typing "kinases" adds to an existing "Kinases" instead of
				// creating a second list.
				TACResultGeneList geneList = tacResult.GeneListManager.SavedGeneLists.FirstOrDefault(g => g.Info.Name.Equals(geneListName, StringComparison.OrdinalIgnoreCase));
				if (remove)
				{
					if (geneList != null)
						geneList.RemoveRows(ids);
				}
				else
				{
					if (geneList == null)
						tacResult.GeneListManager.AddGeneList(geneListName, ids);
					else
						geneList.AddRows(ids);
				}

				// Saved even when a removal matched no list.
				settings.Set("LastModifed_GeneList", geneListName);
			}
		}
	}
}
