/*
 * Decides whether an exception thrown by an HTTP call should be retried, using the codes and
 * ranges in the given RetryOptions. For an HttpResponseException, IsTransient first checks the
 * exact status code against RetryOnCodes, then maps it with ToRange and checks RetryOnRanges. An
 * HttpRequestException is treated as transient whatever the options say, and any other exception
 * is not.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using Microsoft.Practices.TransientFaultHandling;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     A class detecting transient http errors.
    /// </summary>
    public class HttpTransientErrorDetectionStrategy : ITransientErrorDetectionStrategy
    {
        private RetryOptions _options;
        
        /// <summary>
        ///     Constructor of <code><see cref="HttpTransientErrorDetectionStrategy"></see></code>.
        /// </summary>
        public HttpTransientErrorDetectionStrategy(RetryOptions options)
        {
            _options = options;
        }

        /// <summary>
        ///     Method to tell whether the given exception is considered transient and thus retriable.
        /// </summary>
        /// <param name="ex">The exception</param>
        /// <returns>whether the exception is considered transient</returns>
        public bool IsTransient(Exception ex)
        {
            var responseException = ex as HttpResponseException;
            if (responseException != null)
            {
                if (responseException.Response == null)
                {
                    // Without a response there is no status code to match, so the error is never
                    // retried.
                    return false;
                }

                if (_options.RetryOnCodes.Contains(responseException.Response.StatusCode)) {
                    return true;
                }
                
                // Example: 503 that is not listed in RetryOnCodes maps to ServerError5XX and is
                // retried only if RetryOnRanges contains that range.
                var range = ToRange(responseException.Response.StatusCode);
                if (_options.RetryOnRanges.Contains(range)) {
                    return true;
                }

                return false;
            }

            // No status code is available here, so this case ignores the options entirely.
            if (ex is HttpRequestException)
            {
                return true;
            }

            return false;
        }

        private RetryOptions.StatusCodeRange ToRange(System.Net.HttpStatusCode statusCode)
        {
            var num = (int)statusCode;
            if (num >= 100 && num <= 199)
	        {
                return RetryOptions.StatusCodeRange.Informational1XX;
	        } else if (num >= 200 && num <= 299)
	        {
                return RetryOptions.StatusCodeRange.Success2XX;
	        } else if (num >= 300 && num <= 399)
	        {
                return RetryOptions.StatusCodeRange.Redirection3XX;
	        } else if (num >= 400 && num <= 499)
	        {
                return RetryOptions.StatusCodeRange.ClientError4XX;
	        } else {
                // Every code outside 100–499 lands here, including codes below 100 and above 599;
                // 600, for instance, is treated as ServerError5XX.
                return RetryOptions.StatusCodeRange.ServerError5XX;
	        }
        }
    }
}
