/*
 * Adjusts a table view model for interaction contrasts by switching both its table type and its
 * settings. When the current contrast is an interaction, TableType carries the
 * "interactionContrast." prefix and Settings returns the "interactionContrast" sub-config. For any
 * other kind, the prefix is removed and the base settings are used. The table type is re-derived
 * at construction and before the base reacts to each contrast change.
 */
using System;
using System.Collections.Generic;

using TACLibrary.Analysis;
using TACLibrary.Config;
using TACResources.Table;

namespace TACViewerLibrary
{
    public abstract class ContrastTableVM
        : TableVM
    {
        private const string INTERACTION_TABLE_TYPE_PREFIX = "interactionContrast.";

        /// <summary>
        /// Filled lazily and then kept; the same sub-config is reused for every interaction
        /// contrast.
        /// </summary>
        private ViewerSetting _interactionSettings;

        public ContrastTableVM(
            string tableType,
            ViewerSetting settings,
            ContrastVM currentContrast,
            List<ContrastVM> allContrasts)
            : base(tableType, settings, currentContrast, allContrasts)
        {
            SetCurrentTableType();
        }

        public override ViewerSetting Settings
        {
            // Returns the interaction sub-config only while the current contrast is an
            // interaction; otherwise, including with no contrast, it returns the base settings.
            get
            {
                if (CurrentContrast != null && CurrentContrast.ContrastType == ContrastType.Interaction)
                {
                    if (_interactionSettings == null)
                    {
                        _interactionSettings = base.Settings.GetSubConfig("interactionContrast");
                    }
                    return _interactionSettings;
                }
                else
                {
                    return base.Settings;
                }
            }
        }

        protected override void OnCurrentContrastChanged()
        {
            // TableType is updated before the base handler runs, so the base sees the type that
            // matches the new contrast.
            SetCurrentTableType();

            base.OnCurrentContrastChanged();
        }

        /// <summary>
        /// Makes the prefix track the contrast kind: "X" becomes "interactionContrast.X" for an
        /// interaction, and "interactionContrast.X" returns to "X" otherwise. The StartsWith checks
        /// keep repeated calls from adding the prefix twice. A null contrast leaves TableType
        /// unchanged.
        /// </summary>
        private void SetCurrentTableType()
        {
            if (CurrentContrast != null)
            {
                if (CurrentContrast.ContrastType == ContrastType.Interaction)
                {
                    if (!TableType.StartsWith(INTERACTION_TABLE_TYPE_PREFIX))
                    {
                        TableType = INTERACTION_TABLE_TYPE_PREFIX + TableType;
                    }
                }
                else if (TableType.StartsWith(INTERACTION_TABLE_TYPE_PREFIX))
                {
                    TableType = TableType.Substring(INTERACTION_TABLE_TYPE_PREFIX.Length, TableType.Length - INTERACTION_TABLE_TYPE_PREFIX.Length);
                }
            }
        }
    }
}
