/*
 * Collects the messages of an exception and its inner exceptions, outermost first, and joins them,
 * by default one per line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalroNia.Wpf.Extensions
{
    public static class ExceptionExtensions
    {
        public static string GetAllMessages(this Exception e, string separator)
        {
            var errorMsgList = e.GetAllMessagesList();
            // Repeats are dropped, so a wrapper that copies its inner exception's message shows it
            // once.
            var distinctList = errorMsgList.Distinct();
            return string.Join(separator, distinctList);
        }

        public static string GetAllMessages(this Exception e)
        {
            return e.GetAllMessages(Environment.NewLine);
        }

        public static List<string> GetAllMessagesList(this Exception e)
        {
            List<string> messages = new List<string>();
            // A null exception or an empty message ends the chain there, and inner exceptions
            // below it are left out.
            if (e != null && !string.IsNullOrEmpty(e.Message))
            {
                messages.Add(e.Message);
                if (e.InnerException != null)
                    messages.AddRange(e.InnerException.GetAllMessagesList());
            }
            return messages;
        }
    }
}
