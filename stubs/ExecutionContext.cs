// Stand-in for the core library's execution context (IExecutionContext, ApplicationServices): the
// log item, logger and metrics log of a request or of the application. By default it holds the
// console log and the in-memory metrics log of Diagnostics.cs.
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Dorvanex
{
    /// <summary>
    ///     A request's context, which callers put on a request with SetExecutionContext.
    /// </summary>
    public interface IExecutionContext
    {
        /// <summary>The request's log item.</summary>
        LogItem GetLogItem();

        /// <summary>The metrics log.</summary>
        IMetricsLog GetMetricsLogger();

        /// <summary>The logger.</summary>
        ILog GetLogger();
    }

    /// <summary>
    ///     The application's services.
    /// </summary>
    public static class ApplicationServices
    {
        /// <summary>
        ///     The application's context, used where a request has none.
        /// </summary>
        public static ServiceExecutionContext Context { get; set; } = new ServiceExecutionContext();
    }

    /// <summary>
    ///     A context with one log item for its life, a logger and a metrics log.
    /// </summary>
    public class ServiceExecutionContext : IExecutionContext
    {
        private readonly LogItem _item = new LogItem();
        private readonly ILog _log;
        private readonly IMetricsLog _metrics;

        /// <summary>
        ///     A context over the console log and a new in-memory metrics log.
        /// </summary>
        public ServiceExecutionContext()
            : this(new ConsoleLog(), new InMemoryMetricsLog())
        {
        }

        /// <summary>
        ///     A context over the given logger and metrics log.
        /// </summary>
        public ServiceExecutionContext(ILog log, IMetricsLog metrics)
        {
            Guard.IsNull(log, "log");
            Guard.IsNull(metrics, "metrics");

            _log = log;
            _metrics = metrics;
        }

        /// <summary>The same log item on every call.</summary>
        public LogItem GetLogItem()
        {
            return _item;
        }

        /// <summary>A fresh log item on every call.</summary>
        public LogItem GetNewLogItem()
        {
            return new LogItem();
        }

        /// <summary>The metrics log.</summary>
        public IMetricsLog GetMetricsLogger()
        {
            return _metrics;
        }

        /// <summary>The logger.</summary>
        public ILog GetLogger()
        {
            return _log;
        }
    }
}
