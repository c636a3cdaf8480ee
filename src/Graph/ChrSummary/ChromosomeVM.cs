/*
 * Holds one chromosome's cytobands and data points and derives the genomic extents the chromosome
 * control draws from. Cytobands are added one at a time with Add, then Initialize sorts them, sets
 * Position from the first band's start to the last band's end, and takes the first two
 * acen-stained bands as Acen1 and Acen2 with the intervals before and after them. SortData orders
 * DataCollection by position and widens Position to cover the data as well as the bands.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using TACLibrary;
using TACResources.ViewModels;

#endregion

namespace TACViewerLibrary.Graph.ChrSummary
{
    public class ChromosomeVM : BaseVM
    {
        #region Private data members

        private GenomicPosition _position;

        #endregion

        #region Public properties

        public string Chromosome { get; private set; }

        public byte ChrNumber { get; private set; }

        public GenomicPosition Position
        {
            get { return _position; }
            private set
            {
                // PropertyChanged fires only when the value actually changes.
                if (_position == value) { return; }
                _position = value;
                OnPropertyChanged("Position");
            }
        }

        // All cytobands, including the two centromere bands, if applicable
        public List<CytobandVM> Cytobands { get; private set; }
        public CytobandVM Acen1 { get; private set; } // First centromere band
        public CytobandVM Acen2 { get; private set; } // Second centromere band
        /// <summary>
        /// FirstHalf runs from the chromosome start to Acen1's start, and SecondHalf from Acen2's
        /// end to the chromosome end; each stays null until Initialize finds the matching band.
        /// </summary>
        public GenomicPosition? FirstHalf { get; private set; }
        public GenomicPosition? SecondHalf { get; private set; }

        // Data
        public List<ChrDataVM> DataCollection { get; private set; }

        #endregion

        #region Constructor

        public ChromosomeVM(string chr, byte chrNumber)
        {
            DataCollection = new List<ChrDataVM>();

            Chromosome = chr;
            ChrNumber = chrNumber;

            Cytobands = new List<CytobandVM>();
        }

        #endregion

        #region Data

        public void ClearData()
        {
            // The list is replaced rather than cleared, so a caller still holding the old list
            // keeps its items; an empty list is left as it is.
            if (DataCollection.Count > 0) { DataCollection = new List<ChrDataVM>(); }
        }

        public void SortData()
        {
            // Sorting builds a new list, so DataCollection is a different instance after each
            // call.
            DataCollection = DataCollection.OrderBy(d => d.Position).ToList();

            GenomicPosition position = new GenomicPosition();

            // Position is rebuilt from the cytobands (first start to last end, which depends on
            // Initialize having sorted them) and then stretched to include the first data point's
            // start and the last data point's end.
            if (Cytobands.Count > 0)
            {
                position = new GenomicPosition(Cytobands[0].Position.Start,
                    Cytobands[Cytobands.Count - 1].Position.End);
            }

            if (DataCollection.Count > 0)
            {
                position = new GenomicPosition(Math.Min(position.Start, DataCollection[0].Position.Start),
                    Math.Max(position.End, DataCollection[DataCollection.Count - 1].Position.End));
            }

            Position = position;
        }

        #endregion

        #region Cytobands

        public void Add(Cytoband cytoband)
        {
            Cytobands.Add(new CytobandVM(cytoband));
        }

        public void Initialize()
        {
            // Without cytobands nothing changes, so Position, Acen1, Acen2 and both halves keep
            // their earlier values.
            if (Cytobands.Count == 0) { return; }

            Cytobands = Cytobands.OrderBy(c => c.Position).ToList();
            Position = new GenomicPosition(Cytobands[0].Position.Start,
                Cytobands[Cytobands.Count - 1].Position.End);

            foreach (var cytoband in Cytobands)
            {
                // Only acen-stained bands count. The first found becomes Acen1 and the second
                // Acen2, after which the loop stops, so any later acen bands are ignored.
                if (cytoband.Stain != GieStain.acen) { continue; }

                if (Acen1 == null)
                {
                    Acen1 = cytoband;
                    FirstHalf = new GenomicPosition(Position.Start, Acen1.Position.Start);
                }
                else
                {
                    Acen2 = cytoband;
                    SecondHalf = new GenomicPosition(Acen2.Position.End, Position.End);
                    break;
                }
            }
        }

        #endregion
    }
}
