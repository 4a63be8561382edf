/*
 * Program-specific exception, built with or without a message.
 */
namespace DiskTraceCS
{
    using System;

    public class DiskTraceCSException : Exception
    {
        public DiskTraceCSException() : base() { }
        public DiskTraceCSException(string message) : base(message) { }
    }
}
