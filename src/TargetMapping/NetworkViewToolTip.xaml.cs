/*
 * Fills a tooltip control with details about one mapping node, reading its ID, fold change, ANOVA
 * p-value and optional annotation fields from a NetworkVM. SetContent must be called after
 * construction for the tooltip to show any data.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using TACLibrary;
using System;

namespace TACViewerLibrary.TargetMapping {
    partial class NetworkViewToolTip : UserControl {

        public NetworkViewToolTip() {
            InitializeComponent();
        }

        public void SetContent(NetworkVM networkVM, MappingNode node) {

            _idTB.Text = node.Data.ID;
            _foldChangeTB.Text = Utils.RoundFloatToString(networkVM.GetFoldChange(node));

            _anovaTB.Text = Utils.PValueToString(networkVM.GetANOVAPValue(node));

            // Holds label/value rows for the items control; a field whose value is null or empty
            // gets no row, so the list may be empty.
            List<Tuple<string, string>> source = new List<Tuple<string, string>>();
            string val = networkVM.GetGeneSymbol(node);
            if (!string.IsNullOrEmpty(val)) {
                source.Add(new Tuple<string, string>("Gene Symbol:", val));
            }

            val = networkVM.GetTranscriptID_ArrayDesign(node);
            if (!string.IsNullOrEmpty(val)) {
                source.Add(new Tuple<string, string>("Transcript ID(Array Design):", val));
            }

            val = networkVM.GetAccession(node);
            if (!string.IsNullOrEmpty(val)) {
                source.Add(new Tuple<string, string>("Accession:", val));
            }

            // Assigning a new list replaces the rows from any earlier call.
            _itemsControl.ItemsSource = source;
        }
    }
}
