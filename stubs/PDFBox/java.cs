// Stand-in for the parts of the Java class library (java.lang, java.io, java.util) that 002_PDFA3 calls through
// IKVM: exceptions, byte streams, a list, an insertion-ordered map and the calendar, on .NET's own types.
using System;
using System.Collections.Generic;
using System.IO;

namespace java.lang
{
    /// <summary>Java's checked exception: the message as toString() gives it, the trace to stderr.</summary>
    public class Exception : System.Exception
    {
        public Exception(string message, System.Exception inner = null) : base(message, inner) { }

        public string toString() => GetType().FullName + (Message == null ? "" : ": " + Message);

        public void printStackTrace() => Console.Error.WriteLine(ToString());
    }

    public class Integer
    {
        internal readonly int value;

        public Integer(int value) { this.value = value; }

        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace java.io
{
    public class IOException : java.lang.Exception
    {
        public IOException(string message, System.Exception inner = null) : base(message, inner) { }
    }

    /// <summary>A byte source; read returns -1 at its end.</summary>
    public abstract class InputStream
    {
        internal Stream stream;

        public int read(byte[] b)
        {
            try
            {
                int n = stream.Read(b, 0, b.Length);
                return n == 0 && b.Length > 0 ? -1 : n;
            }
            catch (System.IO.IOException e) { throw new IOException(e.Message, e); }
        }

        internal byte[] readAll()
        {
            try
            {
                using (var m = new MemoryStream())
                {
                    stream.CopyTo(m);
                    return m.ToArray();
                }
            }
            catch (System.IO.IOException e) { throw new IOException(e.Message, e); }
            finally { stream.Dispose(); }
        }
    }

    public class ByteArrayInputStream : InputStream
    {
        public ByteArrayInputStream(byte[] buf) { stream = new MemoryStream(buf, false); }
    }

    public class FileInputStream : InputStream
    {
        public FileInputStream(string name)
        {
            try { stream = File.OpenRead(name); }
            catch (System.Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                // Java throws FileNotFoundException, a subclass of IOException, for a file it
                // cannot open; here it is a plain IOException with the same "name (reason)"
                // message form.
                throw new IOException(name + " (" + e.Message + ")", e);
            }
        }
    }

    public class BufferedInputStream : InputStream
    {
        public BufferedInputStream(InputStream input) { stream = new BufferedStream(input.stream); }
    }

    public class ByteArrayOutputStream
    {
        readonly MemoryStream buf = new MemoryStream();

        public void write(byte[] b, int off, int len) => buf.Write(b, off, len);

        public byte[] toByteArray() => buf.ToArray();
    }
}

namespace java.util
{
    /// <summary>
    /// Offers only the members of .NET's ArrayList (Add, Count, the indexer), not Java's add, get
    /// or size.
    /// </summary>
    public class ArrayList : System.Collections.ArrayList { }

    public class Calendar
    {
        internal DateTimeOffset time = DateTimeOffset.Now;

        public static Calendar getInstance() => new GregorianCalendar();
    }

    public class GregorianCalendar : Calendar { }

    public interface Set
    {
        object[] toArray();
    }

    public interface Map
    {
        object get(object key);
        object put(object key, object value);
        void putAll(Map m);
        Set keySet();
    }

    /// <summary>A map that keeps its keys in the order they were first put.</summary>
    public class HashMap : Map, Set
    {
        readonly List<object> keys = new List<object>();
        readonly Dictionary<object, object> values = new Dictionary<object, object>();

        /// <summary>
        /// A null key makes Dictionary throw ArgumentNullException, whereas Java's HashMap accepts
        /// null as a key.
        /// </summary>
        public object get(object key) => values.TryGetValue(key, out object v) ? v : null;

        public object put(object key, object value)
        {
            object old = get(key);
            if (!values.ContainsKey(key)) keys.Add(key);
            values[key] = value;
            return old;
        }

        public void putAll(Map m)
        {
            foreach (object k in m.keySet().toArray()) put(k, m.get(k));
        }

        public Set keySet() => this;

        object[] Set.toArray() => keys.ToArray();
    }
}
