/*
 * Scores a transcript against a cluster's PSRs so that isoforms agreeing with the splicing pattern
 * rank higher. Each expressed PSR with data adds its log splicing index, weighted by p-value, with
 * a sign set by whether the transcript covers that PSR.
 */
using System;
using System.Collections.Generic;
using TACLibrary;
using TACResources;

namespace TACViewerLibrary.AltSplice.GenomicView {
	public class IsoformSorter {
		public static double GetScore(Transcript transcript, PValueType pValueType, float pValueCutoff, List<PsrVM> psrs) {
			double score = 0;
			for (int i = 0; i < psrs.Count; i++) {
				var psr = psrs[i];
				if (!psr.HasData || psr.Type == PsrType.UnknownTCID || !psr.IsExpressedInAtleastOneCondition) continue;

				var pValue = pValueType == PValueType.FDR ? psr.FDRPValue : psr.PValue;
				double diff = 0;
				var contains = IsPresent(transcript.Exons, psr.Position);
				var multiplier = GetPvalueMultiplier(pValue, pValueCutoff);
				var splicingIndex = psr.SplicingIndex;
				// For example, a log SI of 2 with p below the cutoff (×1.5) adds +3 if the
				// transcript contains the PSR and -3 if it does not; an SI of zero or NaN adds
				// nothing.
				if (!float.IsNaN(splicingIndex)) {
					splicingIndex = Utils.LinearToLog(splicingIndex);
					if (splicingIndex > 0 && contains) {
						diff = splicingIndex * multiplier;
					} else if (splicingIndex < 0 && !contains) {
						diff = Math.Abs(splicingIndex) * multiplier;
					} else if (splicingIndex > 0 && !contains) {
						diff = -splicingIndex * multiplier;
					} else if (splicingIndex < 0 && contains) {
						diff = splicingIndex * multiplier;
					}
				}

				score += diff;
			}
			return score;
		}

		static float GetPvalueMultiplier(float pValue, float pValueCutoff) {
			var min = 1f;
			if (!float.IsNaN(pValue) && (pValue < pValueCutoff))
				min = 1.5f;
			return min;
		}

		static bool IsPresent(List<Exon> exons, GenomicPosition psrPosition) {
			foreach (var exon in exons) {
				// Counts as present when either position contains the other; partial overlap does
				// not count.
				if (!psrPosition.Contains(exon.Position) && !exon.Position.Contains(psrPosition)) continue;
				return true;
			}
			return false;
		}
	}
}
