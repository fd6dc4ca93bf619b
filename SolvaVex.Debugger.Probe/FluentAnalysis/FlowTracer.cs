using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace P_F_A
{
    /// <summary>
    /// The calls FlowTracerSyntaxRewriter wraps around each operator of a query: they count the items each operator
    /// gives and note the exception an operator throws (once, against the operator it came out of first).
    /// <see cref="FormatIndexes"/> runs the whole query and returns the counts as text; the extension reads them back
    /// with <see cref="ParseIndexes"/>.
    /// </summary>
    public static class FlowTracer
    {
        private const char FieldSeparator = '\t';
        private const char EntrySeparator = '\n';

        private static readonly Dictionary<int, TraceInfo> _traceInfos = new Dictionary<int, TraceInfo>();
        private static readonly HashSet<Exception> _recordedExceptions = new HashSet<Exception>();
        private static readonly object _lock = new object();

        /// <summary>Forgets the counts of the previous run.</summary>
        public static bool ClearAll()
        {
            lock (_lock)
            {
                _traceInfos.Clear();
                _recordedExceptions.Clear();
            }
            return true;
        }

        /// <summary>Runs the traced query (reading a lazy result to its end) and returns each operator's counts as text.</summary>
        public static string FormatIndexes<T>(bool cleared, Func<T> query)
        {
            try
            {
                object result = query();
                if (result is IEnumerable enumerable && !(result is string) && !(result is ICollection))
                {
                    foreach (var _ in enumerable)
                    {
                    }
                }
            }
            catch (Exception)
            {
                // The operator that threw has recorded it.
            }
            lock (_lock)
            {
                var text = new StringBuilder();
                foreach (var entry in _traceInfos.OrderBy(e => e.Key))
                {
                    var info = entry.Value;
                    text.Append(entry.Key.ToString(CultureInfo.InvariantCulture)).Append(FieldSeparator)
                        .Append(info.NumberOfItems.ToString(CultureInfo.InvariantCulture)).Append(FieldSeparator)
                        .Append(info.HasException ? "1" : "0").Append(FieldSeparator)
                        .Append(Clean(info.ExceptionFullName)).Append(FieldSeparator)
                        .Append(Clean(info.ExceptionType)).Append(FieldSeparator)
                        .Append(Clean(info.ExceptionMessage)).Append(EntrySeparator);
                }
                return text.ToString();
            }
        }

        public static Dictionary<int, TraceInfo> ParseIndexes(string formattedIndexes)
        {
            var result = new Dictionary<int, TraceInfo>();
            foreach (var entry in (formattedIndexes ?? string.Empty).Split(new[] { EntrySeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                var fields = entry.Split(FieldSeparator);
                result[int.Parse(fields[0], CultureInfo.InvariantCulture)] = new TraceInfo
                {
                    NumberOfItems = int.Parse(fields[1], CultureInfo.InvariantCulture),
                    HasException = fields[2] == "1",
                    ExceptionFullName = NullIfEmpty(fields[3]),
                    ExceptionType = NullIfEmpty(fields[4]),
                    ExceptionMessage = NullIfEmpty(fields[5])
                };
            }
            return result;
        }

        /// <summary>A lazy operator: counts its items as they are read.</summary>
        public static IEnumerable<T> TraceOperator<T>(IEnumerable<T> source, int operationIndex, bool traceOriginalItem)
        {
            GetTraceInfo(operationIndex);
            using (var enumerator = source.GetEnumerator())
            {
                while (Next(enumerator, operationIndex))
                {
                    lock (_lock)
                    {
                        GetTraceInfo(operationIndex).NumberOfItems++;
                    }
                    yield return enumerator.Current;
                }
            }
        }

        /// <summary>An operator that returns one value (Count, First …): counts its result.</summary>
        public static T TraceOperator<T>(Func<T> operation, int operationIndex, bool traceOriginalItem)
        {
            var result = Run(operation, operationIndex);
            lock (_lock)
            {
                GetTraceInfo(operationIndex).NumberOfItems = 1;
            }
            return result;
        }

        public static void TraceOperatorWithAction(Action operation, int operationIndex, bool traceOriginalItem)
        {
            Run(() => { operation(); return true; }, operationIndex);
        }

        /// <summary>A source or a call whose result is kept as it is: counts the items of a collection.</summary>
        public static T TraceOperatorWithFunc<T>(Func<T> operation, int operationIndex, bool traceOriginalItem)
        {
            var result = Run(operation, operationIndex);
            lock (_lock)
            {
                GetTraceInfo(operationIndex).NumberOfItems = result is ICollection collection ? collection.Count : 1;
            }
            return result;
        }

        /// <summary>An operator that reads all its items at once (ToList, ToArray …).</summary>
        public static T TraceEagerOperatorWithFunc<T>(Func<T> operation, int operationIndex, bool traceOriginalItem)
        {
            return TraceOperatorWithFunc(operation, operationIndex, traceOriginalItem);
        }

        public static IOrderedEnumerable<T> TraceOrderBy<T, TKey>(IEnumerable<T> source, Func<T, TKey> keySelector, int operationIndex, bool traceOriginalItem)
        {
            return new TracedOrderedEnumerable<T>(source.OrderBy(TraceKey(keySelector, operationIndex)), operationIndex);
        }

        public static IOrderedEnumerable<T> TraceOrderByDescending<T, TKey>(IEnumerable<T> source, Func<T, TKey> keySelector, int operationIndex, bool traceOriginalItem)
        {
            return new TracedOrderedEnumerable<T>(source.OrderByDescending(TraceKey(keySelector, operationIndex)), operationIndex);
        }

        public static IOrderedEnumerable<T> TraceThenBy<T, TKey>(IOrderedEnumerable<T> source, Func<T, TKey> keySelector, int operationIndex, bool traceOriginalItem)
        {
            return new TracedOrderedEnumerable<T>(source.ThenBy(TraceKey(keySelector, operationIndex)), operationIndex);
        }

        public static IOrderedEnumerable<T> TraceThenByDescending<T, TKey>(IOrderedEnumerable<T> source, Func<T, TKey> keySelector, int operationIndex, bool traceOriginalItem)
        {
            return new TracedOrderedEnumerable<T>(source.ThenByDescending(TraceKey(keySelector, operationIndex)), operationIndex);
        }

        private static Func<T, TKey> TraceKey<T, TKey>(Func<T, TKey> keySelector, int operationIndex)
        {
            return item => Run(() => keySelector(item), operationIndex);
        }

        private static bool Next<T>(IEnumerator<T> enumerator, int operationIndex)
        {
            return Run(enumerator.MoveNext, operationIndex);
        }

        private static T Run<T>(Func<T> operation, int operationIndex)
        {
            try
            {
                return operation();
            }
            catch (Exception exception)
            {
                lock (_lock)
                {
                    if (_recordedExceptions.Add(exception))
                    {
                        var info = GetTraceInfo(operationIndex);
                        info.HasException = true;
                        info.ExceptionFullName = exception.GetType().FullName;
                        info.ExceptionType = exception.GetType().FullName;
                        info.ExceptionMessage = exception.Message;
                    }
                }
                throw;
            }
        }

        private static TraceInfo GetTraceInfo(int operationIndex)
        {
            lock (_lock)
            {
                if (!_traceInfos.TryGetValue(operationIndex, out var info))
                {
                    info = new TraceInfo();
                    _traceInfos.Add(operationIndex, info);
                }
                return info;
            }
        }

        private static string Clean(string value)
        {
            return (value ?? string.Empty).Replace(FieldSeparator, ' ').Replace(EntrySeparator, ' ').Replace('\r', ' ');
        }

        private static string NullIfEmpty(string value) => value.Length == 0 ? null : value;
    }
}
