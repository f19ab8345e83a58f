/*
 * Builds a readable report of an exception: the type name and message of the outer exception and
 * then of each nested inner exception, separated by blank lines, followed by the stack trace of
 * the outermost exception only.
 */
using System;
using System.Text;

namespace LatestTradeRumors
{
    public class ExceptionHandler
    {
        public static string ToString(Exception ex)
        {
            return GetString(ex);
        }

        private static string GetString(Exception ex)
        {
            var sb = new StringBuilder();

            GetStringRecursive(ex, sb);
            sb.AppendLine();
            sb.AppendLine("Stack trace: ");
            sb.AppendLine(ex.StackTrace);

            return sb.ToString();
        }

        private static void GetStringRecursive(Exception ex, StringBuilder sb)
        {
            sb.AppendLine(ex.GetType().Name + ": ");
            sb.AppendLine(ex.Message);

            // Recursion stops at the innermost exception, whose InnerException is null.
            if (ex.InnerException != null)
            {
                sb.AppendLine();
                GetStringRecursive(ex.InnerException, sb);

            }
        }
    }
}
