/*
 * Hosts a sample table in a tab titled "Sample Table". The constructor fetches the "sample_table"
 * accessor from the result, builds a SampleTableVM with no current contrast and no contrast list,
 * and initializes it. Saving the tab saves the table before the base save runs. Disposing the tab
 * disposes the table and drops the reference.
 */
using System.Windows;

using TACLibrary;
using TACLibrary.Config;
using TACLibrary.Table;
using TACLibrary.Threshold;

namespace TACViewerLibrary.Sample
{
    public class SampleTableTabVM : ResultTabVM
    {
        public SampleTableVM Table { get; private set; }
        
        public ITableAccessor TableAccessor { get; private set; }
        
        public SampleTableTabVM(TACResult tacResult, SampleThresholdTable thresholdTable, ViewerSetting settings) : base("Sample Table")
        {
            TableAccessor = tacResult.TableManager.GetTableAccessor("sample_table");
            // Null is passed for both the current contrast and the contrast list, and the result's
            // array type selects the table type key.
            Table = new SampleTableVM(
                tacResult, thresholdTable, TableAccessor,
                tacResult.ArrayType, settings, null, null
            );
            // Runs after the SampleTableVM constructor has already set TableAccessor and
            // registered the reanalyze button.
            Table.Initialize();
        }
        
        protected override FrameworkElement CreateNewView()
        {
            return new SampleTableTabView();
        }

        protected override void OnSave()
        {
            Table.Save();
            base.OnSave();
        }

        protected override void OnDispose()
        {
            // Clearing Table after disposal makes a second OnDispose skip the table instead of
            // disposing it twice.
            if (Table != null)
            {
                Table.Dispose();
                Table = null;
            }
            base.OnDispose();
        }
    } // End of class SampleTableTabVM
}
