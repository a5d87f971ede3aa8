// Stand-in for the host program's library MPModel (MPModel.Tools, MPModel.Exceptions, MPModel.Tools.Serialization):
// error tracing, temporary files, recent-item lists and XML serialisation.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace MPModel.Tools
{
    /// <summary>
    /// Traces errors met while handling files.
    /// </summary>
    public static class CFileTools
    {
        public static void TraceError(Exception e)
        {
            Trace.TraceError("{0}: {1}", e.GetType().Name, e);
        }
    }

    /// <summary>
    /// Temporary files.
    /// </summary>
    public static class TempFileTools
    {
        /// <summary>Creates an empty temporary file (".tmp") and returns its full path.</summary>
        public static string GetTempFileName()
        {
            return Path.GetTempFileName();
        }
    }

    /// <summary>
    /// A most-recent-first list of distinct items holding at most Capacity items.
    /// </summary>
    public class HistoricalList<T> : List<T>
    {
        private readonly int _capacity;

        public HistoricalList(int capacity)
        {
            _capacity = capacity;
        }

        /// <summary>Puts the item first (moving it if already there) and drops the oldest items beyond Capacity.</summary>
        public void Push(T item)
        {
            Remove(item);
            Insert(0, item);
            if (Count > _capacity)
            {
                RemoveRange(_capacity, Count - _capacity);
            }
        }
    }
}

namespace MPModel.Exceptions
{
    /// <summary>
    /// Traces errors.
    /// </summary>
    public static class CErrorTools
    {
        public static void TraceError(Exception e)
        {
            Trace.TraceError("{0}: {1}", e.GetType().Name, e);
        }

        /// <summary>Traces the error with the context it happened in.</summary>
        public static void TraceError(string context, Exception e)
        {
            Trace.TraceError("{0}: {1}: {2}", context, e.GetType().Name, e);
        }
    }
}

namespace MPModel.Tools.Serialization
{
    /// <summary>
    /// XML serialisation to and from a stream; the stream is closed after use.
    /// </summary>
    public static class SerializerHelper
    {
        public static void Serialize<T>(Stream stream, T value)
        {
            using (stream)
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }

        public static T Deserialize<T>(Stream stream)
        {
            using (stream)
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
