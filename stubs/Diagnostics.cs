// Stand-in for the diagnostics library: the log item (LogItem), the logger and metrics log
// interfaces (ILog, IMetricsLog), the copy of the context headers (HeaderNames), a console logger
// (ConsoleLog) and an in-memory metrics log (InMemoryMetricsLog). Only the members that the library
// calls are here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;

namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    ///     A log entry: named properties, with the global properties shared by all entries.
    /// </summary>
    public class LogItem
    {
        private readonly HashSet<string> _facets = new HashSet<string>();

        /// <summary>The properties that every item carries; safe across threads.</summary>
        public static IDictionary<string, object> GlobalProperties { get; } = new ConcurrentDictionary<string, object>();

        /// <summary>This item's properties.</summary>
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        /// <summary>Marks a facet as included in the item.</summary>
        public void AddIncludedFacet(string name)
        {
            _facets.Add(name);
            Properties["facets"] = string.Join(",", _facets);
        }

        /// <summary>Sets the status, keeping an existing one unless overwrite.</summary>
        public void SetStatus(string status, bool overwrite)
        {
            Set("status", status, overwrite);
        }

        /// <summary>Appends a call to the item's call chain.</summary>
        public void AddContextCall(string name)
        {
            Append("context_call", name, ",");
        }

        /// <summary>Sets the duration in ms, keeping an existing one unless overwrite.</summary>
        public void SetDuration(long ms, bool overwrite)
        {
            Set("duration", ms, overwrite);
        }

        /// <summary>Sets the source service.</summary>
        public void SetSourceService(string name)
        {
            Properties["source_service"] = name;
        }

        /// <summary>Sets the error context, or appends to it when append is true.</summary>
        public void SetErrorContext(string text, bool append)
        {
            if (append)
            {
                Append("error_context", text, string.Empty);
            }
            else
            {
                Properties["error_context"] = text;
            }
        }

        /// <summary>Records the exception's type and message.</summary>
        public void Error(Exception ex)
        {
            Properties["error_type"] = ex.GetType().FullName;
            Properties["error_message"] = ex.Message;
        }

        private void Set(string name, object value, bool overwrite)
        {
            if (overwrite || !Properties.ContainsKey(name))
            {
                Properties[name] = value;
            }
        }

        private void Append(string name, string value, string separator)
        {
            object current;
            Properties[name] = Properties.TryGetValue(name, out current) ? current + separator + value : value;
        }
    }

    /// <summary>A logger.</summary>
    public interface ILog
    {
        /// <summary>Logs the item at debug level.</summary>
        void Debug(LogItem item);
    }

    /// <summary>A metrics log.</summary>
    public interface IMetricsLog
    {
        /// <summary>Adds the value to the named count.</summary>
        void Count(string name, long value);

        /// <summary>Records a timing in ms under the name.</summary>
        void Timer(string name, long ms);
    }

    /// <summary>
    ///     Names of the context headers.
    /// </summary>
    public static class HeaderNames
    {
        private static readonly string[] FacetHeaders =
        {
            "x-ads-ctx-user", "x-ads-ctx-identity", "x-ads-ctx-session", "x-ads-ctx-tenant", "x-ads-ctx-job",
            "x-ads-correlation-id", "x-ads-request-id"
        };

        /// <summary>
        ///     Copies the context headers that are present into the item's properties, under their names.
        /// </summary>
        public static void CopyFacetHeaders(HttpHeaders headers, LogItem item)
        {
            foreach (var name in FacetHeaders)
            {
                IEnumerable<string> values;
                if (headers.TryGetValues(name, out values))
                {
                    item.Properties[name] = string.Join(",", values);
                }
            }
        }
    }

    /// <summary>
    ///     Writes one line per item to the console, with the global and the item's properties.
    /// </summary>
    public class ConsoleLog : ILog
    {
        /// <inheritdoc/>
        public void Debug(LogItem item)
        {
            var properties = LogItem.GlobalProperties.Concat(item.Properties).Select(p => $"{p.Key}={p.Value}");
            Console.WriteLine("DEBUG " + string.Join(" ", properties));
        }
    }

    /// <summary>
    ///     Adds up counts and timings by name in memory.
    /// </summary>
    public class InMemoryMetricsLog : IMetricsLog
    {
        private readonly ConcurrentDictionary<string, long> _counts = new ConcurrentDictionary<string, long>();
        private readonly ConcurrentDictionary<string, long> _timings = new ConcurrentDictionary<string, long>();

        /// <summary>The counts by name.</summary>
        public IReadOnlyDictionary<string, long> Counts
        {
            get { return _counts; }
        }

        /// <summary>The summed timings in ms by name.</summary>
        public IReadOnlyDictionary<string, long> Timings
        {
            get { return _timings; }
        }

        /// <inheritdoc/>
        public void Count(string name, long value)
        {
            _counts.AddOrUpdate(name, value, (key, sum) => sum + value);
        }

        /// <inheritdoc/>
        public void Timer(string name, long ms)
        {
            _timings.AddOrUpdate(name, ms, (key, sum) => sum + ms);
        }
    }
}
