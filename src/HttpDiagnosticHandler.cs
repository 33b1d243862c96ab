/*
 * Wraps each HTTP send in a stopwatch. After the inner handler finishes or throws, it builds a log
 * item from the request's execution context, or from the application-wide context when none is
 * attached, adds the duration, source service and HTTP details, and writes the item at debug
 * level. A rolling collector of per-bucket counters tallies logged requests, and its reduced value
 * is stamped on each item as requests_per_sec. When a response exists, a count and a timing metric
 * are sent, keyed by handler name, target name, method and status code. DiagnosticsFilter can
 * suppress logging and stats only for sends that complete; a thrown exception is always logged and
 * then rethrown.
 */
namespace Autodesk.Dorvanex.Net.Http
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    using Autodesk.Dorvanex.Diagnostics;

    /// <summary>
    /// Records timing and diagnostics for incoming and outgoing REST requests.
    /// </summary>
    public class HttpDiagnosticHandler : DelegatingHandler
    {
        /// <summary>
        /// Bucket count passed to the rolling request-rate collector in both constructors.
        /// </summary>
        private const int BufferCount = 5;

        /// <summary>
        /// Tests if a requestshould have logging disabled for diagnostics AND stats.
        /// </summary>
        /// <remarks>
        /// Use this to enhcance the signal/noise of your logs.
        /// </remarks>
        public Func<HttpRequestMessage, bool> DiagnosticsFilter { get; set; }

        /// <summary>
        /// Stays null with the single-argument constructor, so SendAsync then takes the logger from
        /// the context on every call.
        /// </summary>
        private readonly ILog _log;

        private readonly string _name;

        /// <summary>
        /// Created with five buckets and a one-minute span, and reduced by CalculateRequestRate
        /// into the value stamped on each log item.
        /// </summary>
        private readonly RollingStatisticsCollector<BufferEntry, long> _requestRate;

        private bool _disposed = false;

        /// <summary>
        /// Create a new handler to track and log stats for 
        /// each http request made.
        /// </summary>        
        public HttpDiagnosticHandler( string name )
        {
            // A blank name is rejected because it becomes the context call, the source service and
            // the first key of every metric.
            Guard.IsNullOrWhiteSpace( name, "name" );

            _requestRate = new RollingStatisticsCollector<BufferEntry, long>(
                                    BufferCount,
                                    TimeSpan.FromMinutes( 1 ),
                                    CalculateRequestRate );

            _name = name;

        }

        /// <summary>
        /// The logger given here takes precedence over any logger supplied by an execution context.
        /// </summary>
        public HttpDiagnosticHandler( string name, ILog logger )
        {
            Guard.IsNullOrWhiteSpace( name, "name" );
            Guard.IsNull( logger, "logger" );

            _requestRate = new RollingStatisticsCollector<BufferEntry, long>(
                                    BufferCount,
                                    TimeSpan.FromMinutes( 1 ),
                                    CalculateRequestRate );

            _log = logger;
            _name = name;
        }

        protected async override Task<HttpResponseMessage> SendAsync( HttpRequestMessage request, CancellationToken cancellationToken )
        {
            HttpResponseMessage response = null;
            Exception exception = null;

            // Both flags start true so that a send which throws before the filter is checked is
            // still logged and counted.
            bool recordDiagnostics = true;

            bool recordStats = true;
            var timer = Stopwatch.StartNew();

            try
            {
                response = await base.SendAsync( request, cancellationToken ).ConfigureAwait( false );

                // if the diagnostics filter matches the request
                // ignore all logging
                if( this.DiagnosticsFilter != null && this.DiagnosticsFilter( request ) )
                {
                    // The filter is only consulted after a successful send, so a failing request
                    // can never be filtered out.
                    recordDiagnostics = false;
                    recordStats = false;
                }
            }
            catch( Exception ex )
            {
                // Forces logging in the finally block; recordStats is still true here, so failed
                // requests also count toward the rate.
                recordDiagnostics = true;
                // The innermost exception is what gets logged, while the bare throw rethrows the
                // original exception with its stack for the caller.
                exception = ex.GetBaseException();
                throw;
            }
            finally
            {
                if( recordDiagnostics )
                {
                    // Stopped after the await, so the duration covers the full round trip through
                    // the inner handlers.
                    timer.Stop();
                    var duration = timer.ElapsedMilliseconds;

                    var context = request.GetExecutionContext();

                    LogItem item;
                    IMetricsLog metricsLogger;
                    ILog logger;

                    // A request without SetExecutionContext has no context, so the
                    // application-wide context supplies a fresh log item, the metrics logger and
                    // the logger.
                    if( context != null )
                    {
                        item = context.GetLogItem();                        
                        metricsLogger = context.GetMetricsLogger();
                        // The constructor's logger, when given, wins over the context's.
                        logger = ( this._log ?? context.GetLogger() );
                    }
                    else
                    {
                        item = ApplicationServices.Context.GetNewLogItem();
                        metricsLogger = ApplicationServices.Context.GetMetricsLogger();
                        logger = ( this._log ?? ApplicationServices.Context.GetLogger() );
                    }

                    item.AddContextCall( _name );
                    item.SetDuration( duration, true );
                    item.SetSourceService( _name ); // impute this service as the source!

                    item.Http( request );
                    
                    // The filter clears both flags together, so this is true whenever the block
                    // runs and every logged request bumps the current bucket.
                    if( recordStats )
                    {
                        _requestRate.PerformOnCurrent( e => e.Increment() );

                        // stamp the current request rate
                        item.Properties[ "requests_per_sec" ] = _requestRate.Value;
                    }
                    
                    // There is no response when the send threw, so metrics come only from
                    // completed requests, with the status code as one dimension.
                    if( response != null )
                    {
                        var targetName = GetMetricsName( request );

                        item.Http( response );

                        metricsLogger.Count( _name, targetName, request.Method, response.StatusCode );
                        metricsLogger.Time( _name, targetName, request.Method, response.StatusCode, duration );
                    }

                    if( exception != null )
                    {                        
                        item.Error( exception ); // exceptions should always be logged
                    }

                    // Written at debug level whether the request succeeded or failed.
                    logger.Debug( item );
                }
            }
                
            // Reached only on success; on failure the rethrow propagates after the finally block
            // has logged.
            return response;
        }

        /// <summary>
        /// Prefers the Web API controller and action, such as Orders.Get; otherwise uses a name set
        /// by SetRequestName plus the method, such as search.POST; with neither, it returns just
        /// the method, such as GET.
        /// </summary>
        private static string GetMetricsName( HttpRequestMessage request )
        {
            var actionDescriptor = request.GetActionDescriptor();

            if (actionDescriptor?.ControllerDescriptor != null)
            {
                return string.Format( "{0}.{1}", actionDescriptor.ControllerDescriptor.ControllerName, actionDescriptor.ActionName );
            }
            else
            {
                string name = request.GetRequestName();

                if (string.IsNullOrWhiteSpace( name ))
                {
                    return request.Method.ToString();
                }

                return string.Format( "{0}.{1}", name, request.Method );
            }
        }

        /// <summary>
        /// Sums all bucket counts, then divides by the collector's Size and by 60 using integer
        /// division; with Size 5 and 1500 total requests, 1500 / 5 = 300 and 300 / 60 = 5, and any
        /// result below one rounds down to 0.
        /// </summary>
        private long CalculateRequestRate( IEnumerable<BufferEntry> entries )
        {
            // compute total requests in a sliding, N bucket window;    
            // total pesky requests / number of buffers / 60 seconds per minute
            return ( entries.Aggregate( 0L, ( i, entry ) => i + entry.Value ) / this._requestRate.Size / 60L );
        }

        /// <summary>
        /// One bucket's counter, raised once per logged request through PerformOnCurrent.
        /// </summary>
        private class BufferEntry
        {
            /// <summary>
            /// Increment the observed count value.
            /// </summary>
            public void Increment()
            {
                ++Value;
            }

            /// <summary>
            /// Count value of the call.
            /// </summary>
            public long Value
            {
                get;
                private set;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The _disposed flag keeps the collector from being disposed twice, while base
            // disposal still runs on every call.
            if (disposing && !_disposed)
            {
                _requestRate.Dispose();
                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
