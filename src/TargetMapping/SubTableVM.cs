/*
 * A secondary table that shows caller-supplied rows under columns mirrored from a parent table.
 * The constructor subscribes to the parent's accessor column changes, column-collection changes
 * and contrast changes, and OnDispose removes those same handlers. Rows come only from SetRows,
 * which replaces the array that LoadRows returns. Columns are rebuilt as SubTableColumnVM wrappers
 * of the parent's columns, and the first load also captures a "Default View" setting. Comments are
 * written through the parent's accessor and announced as a value change. That change comes back
 * through TableAccessor_ColumnsChanged and bumps the matching column's refresh flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TACLibrary;
using TACLibrary.Config;
using TACLibrary.Table;
using TACResources;
using TACResources.Table;
using TACViewerLibrary.TC;

namespace TACViewerLibrary.TargetMapping
{
    public class SubTableVM : TCTableVM
    {
        /// <summary>
        /// The parent table whose columns, contrasts and accessor this table uses. It is null after
        /// disposal, and SetComments checks for that.
        /// </summary>
        private TCTableVM _table;
        /// <summary>
        /// Built on the first LoadColumns call and then reused, so later column loads do not
        /// replace it.
        /// </summary>
        private TableViewSetting _defaultSettings;

        public SubTableVM(TACResult tacResult, TCTableVM table, ViewerSetting settings)
            : base(tacResult, null, settings, table.CurrentContrast, table.AllContrasts)
        {
            this._table = table;

            // The accessor handler is attached only if the parent has an accessor at construction
            // time.
            if (_table.TableAccessor != null)
            {
                _table.TableAccessor.ColumnsChanged += TableAccessor_ColumnsChanged;
            }
            _table.AllColumnsChanged += AllColumns_CollectionChanged;
            _table.CurrentContrastChanged += _table_CurrentContrastChanged;

            this.ShowViewOptions = false;
            this.ShowAddCommentButton = false;
            this.ShowFilterOptions = false;
            this.Collection.ShowFilteredOnly = false;
            this.CustomButtons.Clear();

            // An empty array, so LoadRows yields no rows until SetRows is called.
            this._fullCollection = new RowVM[] { };
        }

        private void _table_CurrentContrastChanged(object sender, EventArgs e)
        {
            // When the parent's contrast changes, the current state is saved first and then the
            // table reloads.
            this.Save();
            this.Reload(false);
        }

        private void TableAccessor_ColumnsChanged(ITableAccessor accessor, List<TableAccessorColumnChangeEventArgs> changes)
        {
            if (accessor == null || changes == null)
            {
                return;
            }
            foreach (var change in changes)
            {
                if (change.EventType == TableAccessorColumnEvent.ValueChanged)
                {
                    // The column is found by ColumnID, and only the first match has its flag
                    // bumped.
                    var col = this.AllColumns.FirstOrDefault((c) => c.ColumnID == change.ID);
                    if (col != null)
                    {
                        // Raising the refresh flag is what signals bound cells that this column's
                        // values changed.
                        col.RefreshFlag++;
                    }
                }
            }
        }

        private void AllColumns_CollectionChanged(object sender, EventArgs e)
        {
            // The loop runs over a snapshot, because it removes items from AllColumns while
            // walking it.
            var ownColumns = this.AllColumns.ToArray();
            for (int i = 0; i < ownColumns.Length; i++)
            {
                var col = ownColumns[i];
                var isIn = this._table.AllColumns.Any((c) => c.ColumnID == col.ColumnID);
                if (!isIn)
                {
                    this.AllColumns.Remove(col);
                }
            }
            // Missing parent columns are added as new wrappers, while columns present in both
            // tables are kept unchanged. For example, if the parent has A, B, C and this table has
            // A, B, D, then D is removed and a wrapper for C is added.
            foreach (var col in this._table.AllColumns)
            {
                var isIn = this.AllColumns.Any((c) => c.ColumnID == col.ColumnID);
                if (!isIn)
                {
                    this.AllColumns.Add(this.GetSubTableColumn(col));
                }
            }
            this.RaiseCurrentColumnsChanged();
        }

        public override void SetComments(ColumnVM col, string text)
        {
            if (this._table == null || this._table.TableAccessor == null)
            {
                return;
            }
            // Whitespace-only or empty text is stored as null, which clears the comment.
            if (string.IsNullOrWhiteSpace(text))
            {
                text = null;
            }

            // Each selected row is written by its RowIndex in the parent's string column. The
            // change event below is raised even when no row is selected.
            var sourceColumn = this._table.TableAccessor.GetColumn<string>(col.ColumnID, false);
            foreach (var r in this.Collection.SelectedRows)
            {
                sourceColumn.SetValue(r.RowIndex, text);
            }
            this._table.TableAccessor.RaiseColumnsChangedEvent(new List<TableAccessorColumnChangeEventArgs>()
                        {
                            new TableAccessorColumnChangeEventArgs(col.ColumnID, TableAccessorColumnEvent.ValueChanged, TableColumnType.String)
                        });
        }

        private SubTableColumnVM GetSubTableColumn(ColumnVM sourceCol)
        {
            // Width, visibility, order index and sort direction are copied once, when the wrapper
            // is created.
            var newCol = new SubTableColumnVM(sourceCol, this.CopyColumn, this.AllContrasts)
            {
                ColumnWidth = sourceCol.ColumnWidth,
                IsVisible = sourceCol.IsVisible,
                ColumnOrderIndex = sourceCol.ColumnOrderIndex,
                SortDirection = sourceCol.SortDirection
            };

            return newCol;
        }

        public override void Initialize()
        {
            // Custom buttons are cleared before the base initialization runs.
            this.CustomButtons.Clear();
            base.Initialize();
        }

        public void SetRows(RowVM[] rows)
        {
            // The selection is cleared before the rows are swapped, and the array is kept so that
            // later LoadRows calls return it.
            this.Collection.ClearSelection();
            this._fullCollection = rows;
            this.Collection.Clear();
            foreach (var r in rows)
            {
                this.Collection.Add(r);
            }
            // The current sort is reapplied to the new rows before the view refreshes. The last
            // refresh argument is true only when SubTableAccessor is set.
            this.ReapplySort();
            this.Collection.Refresh(false, false, this.SubTableAccessor != null);
        }

        protected override RowVM[] LoadRows()
        {
            return this._fullCollection;
        }

        protected override List<ColumnVM> LoadColumns()
        {
            List<ColumnVM> columns = new List<ColumnVM>(this._table.AllColumns.Count);
            foreach (var c in this._table.AllColumns)
            {
                columns.Add(this.GetSubTableColumn(c));
            }
            // Only the first column load defines the default view, using the current contrast
            // index.
            if (this._defaultSettings == null)
            {
                this._defaultSettings = TableViewSetting.CreateSettingFromColumns("Default View", this.CurrentContrastIndex, columns, true, false);
            }
            return columns;
        }

        protected override List<TableViewSetting> GetDefaultViewSettings()
        {
            // The list holds the one captured default, or is empty if LoadColumns has not yet run.
            if (this._defaultSettings != null)
            {
                return new List<TableViewSetting>() { this._defaultSettings };
            }
            else
            {
                return new List<TableViewSetting>(0);
            }
        }

        protected override void OnDispose()
        {
            // Detaches the same three handlers the constructor attached, then drops the parent
            // reference.
            if (this._table != null)
            {
                if (this._table.TableAccessor != null)
                {
                    this._table.TableAccessor.ColumnsChanged -= TableAccessor_ColumnsChanged;
                }
                this._table.AllColumnsChanged -= AllColumns_CollectionChanged;
                this._table.CurrentContrastChanged -= _table_CurrentContrastChanged;
                this._table = null;
            }
            base.OnDispose();
        }
    }
}
