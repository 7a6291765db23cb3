/*
 * Extension helpers for lists and sequences: inserting into an ordered list, wrapping a sequence
 * in an MvvmCross observable collection, translating hint-value pairs to SKNGHintType while
 * merging opposing low/high pairs, and averaging numeric values. The methods share no state.
 */
using Zalrevel.TeamReporter.SummaryVideoLabelCreator.Enums.Hints;
using MvvmCross;
using MvvmCross.ViewModels;
using SkillReporter.Core.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using IDictionary = System.Collections.IDictionary;

namespace SkillReporter.Core.Infrastructure.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Assumes the list is already ordered by the comparer; a linear scan finds the slot.
        /// </summary>
        public static void AddSorted<T>(this IList<T> list, T item, IComparer<T> comparer = null)
        {
            comparer = comparer is null ? Comparer<T>.Default : comparer;

            int i = 0;
            while (i < list.Count && comparer.Compare(list[i], item) < 1) i++;

            list.Insert(i, item);
        }

        public static MvxObservableCollection<T> ToMvxObservableCollection<T>(this IEnumerable<T> enumerable)
        {
            return new MvxObservableCollection<T>(enumerable);
        }

        /// <summary>
        /// Empty input returns an empty sequence; otherwise the loop enumerates the input a second
        /// time.
        /// </summary>
        public static IEnumerable<KeyValuePair<SKNGHintType, double>> ToSKNGHintTypeCollection(this IEnumerable<KeyValuePair<HintType, double>> enumerable)
        {
            if (!enumerable.Any())
                return Enumerable.Empty<KeyValuePair<SKNGHintType, double>>();


            var hintCollection = new List<KeyValuePair<SKNGHintType, double>>();
            foreach (var keyValuePair in enumerable)
            {
                hintCollection.Add(new KeyValuePair<SKNGHintType, double>(keyValuePair.Key.ToSKNGHintType(), keyValuePair.Value));
            }

            // When both compression hints are positive, every entry with either key is replaced by
            // one combined hint at the first one's position, valued at their maximum: [Low 2, X 1,
            // High 5] becomes [Combined 5, X 1].
            if (hintCollection.Any(hint => hint.Key == SKNGHintType.LowCompressionRate && hint.Value > 0) && hintCollection.Any(hint => hint.Key == SKNGHintType.CompressionRateHigh && hint.Value > 0))
            {
                var maxValue = hintCollection.Where(hint => hint.Key == SKNGHintType.LowCompressionRate || hint.Key == SKNGHintType.CompressionRateHigh).Max(hint => hint.Value);
                var firstIndex = hintCollection.IndexOf(hintCollection.First(hint => hint.Key == SKNGHintType.LowCompressionRate || hint.Key == SKNGHintType.CompressionRateHigh));
                // Inserting before RemoveAll keeps firstIndex valid, because the entries ahead of
                // it are untouched.
                hintCollection.Insert(firstIndex, new KeyValuePair<SKNGHintType, double>(SKNGHintType.CompressionLowAndHighRate, maxValue));
                hintCollection.RemoveAll(hint => hint.Key == SKNGHintType.LowCompressionRate || hint.Key == SKNGHintType.CompressionRateHigh);
            }

            // The same merge is applied to the ventilation hints.
            if (hintCollection.Any(hint => hint.Key == SKNGHintType.VentilationRateLow && hint.Value > 0) && hintCollection.Any(hint => hint.Key == SKNGHintType.VentilationRateHigh && hint.Value > 0))
            {
                var maxValue = hintCollection.Where(hint => hint.Key == SKNGHintType.VentilationRateLow || hint.Key == SKNGHintType.VentilationRateHigh).Max(hint => hint.Value);
                var firstIndex = hintCollection.IndexOf(hintCollection.First(hint => hint.Key == SKNGHintType.VentilationRateLow || hint.Key == SKNGHintType.VentilationRateHigh));
                hintCollection.Insert(firstIndex, new KeyValuePair<SKNGHintType, double>(SKNGHintType.VentilationLowAndRateHigh, maxValue));
                hintCollection.RemoveAll(hint => hint.Key == SKNGHintType.VentilationRateLow || hint.Key == SKNGHintType.VentilationRateHigh);
            }

            return hintCollection;
        }

        /// <summary>
        /// Returns 0 for null or empty input. Math.Round rounds midpoints to even, so [1, 2] with 0
        /// digits gives 2, and [1, 2, 2] with 1 digit gives 1.7.
        /// </summary>
        public static double Average<T>(this IEnumerable<T> data, int roundDecimalDigit = 0) where T : struct
        {
            if (data == null || data.Count() == 0)
            {
                return 0;
            }
            return Math.Round(data.Sum(x => Convert.ToDouble(x)) / data.Count(), roundDecimalDigit);
        }
    }
}
