/*
 * Adds to a LogItem's error context a string that names the Web API catch block that caught an
 * exception and lists the action's arguments. For example, block "Action" with arguments id=5 and
 * name=x produces "{Action:{id=5,name=x}}".
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Http.ExceptionHandling;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.Dorvanex.Net.Http
{
    /// <summary>
    ///     Extensions to LogItem.
    /// </summary>
    public static class LogItemErrorExtensions
    {
        /// <summary>
        /// Sets the error from an exception logger context.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="context">The context</param>
        public static void SetErrorContext(this LogItem item, ExceptionLoggerContext context)
        {
            if (context == null)
            {
                return;
            }

            // "_" is kept when the catch block or the action context is missing, or when the
            // action has no arguments.
            var blockName = "_";
            var actionParams = "_";
            if (context.ExceptionContext.CatchBlock != null)
            {
                blockName = context.ExceptionContext.CatchBlock.Name;
            }
            if (context.ExceptionContext.ActionContext != null)
            {
                actionParams = ToParametersString(context.ExceptionContext.ActionContext.ActionArguments) ?? "_";
            }

            item.SetErrorContext("{" + $"{blockName}:{actionParams}" + "}", append: true);
        }

        private static string ToParametersString(Dictionary<string, object> value)
        {
            // A null or empty argument dictionary gives null, which the caller turns into "_".
            if (value == null || value.Count == 0)
            {
                return null;
            }

            var sb = new StringBuilder();
            sb.Append("{");
            // Each value is formatted through string interpolation, so a null argument produces
            // "key=" with nothing after it.
            var list = value.Select(kvp => $"{kvp.Key}={kvp.Value}").ToList();
            sb.Append(string.Join(",", list));
            sb.Append("}");
            return sb.ToString();
        }
    }
}
