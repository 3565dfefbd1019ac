// Stand-in for the ThingMagic MercuryAPI RFID reader SDK (namespace ThingMagic), which no package
// registry serves. A device is not rebuilt: this behaves as the SDK does with no reader attached.
// Create accepts the URI, Connect fails with ReaderException, and every other call on the
// unconnected reader fails the same way. Only the members the tool-control parts call are here.
using System;
using System.Collections.Generic;

namespace ThingMagic
{
    /// <summary>
    /// A reader reached through a URI such as tmr://host. Nothing answers here, so it never
    /// connects.
    /// </summary>
    public class Reader : IDisposable
    {
        /// <summary>
        /// Regulatory regions; only the value the callers name is listed.
        /// </summary>
        public enum Region
        {
            UNSPEC
        }

        private readonly string mUri;

        private Reader(string uri)
        {
            mUri = uri;
        }

        /// <summary>
        /// Makes the reader object for the URI without contacting it.
        /// </summary>
        public static Reader Create(string uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            return new Reader(uri);
        }

        public void Connect()
        {
            throw NotConnected();
        }

        public object ParamGet(string name)
        {
            throw NotConnected();
        }

        public void ParamSet(string name, object value)
        {
            throw NotConnected();
        }

        public TagReadData[] Read(int milliseconds)
        {
            throw NotConnected();
        }

        /// <summary>
        /// Releases the connection; there is none, so nothing happens.
        /// </summary>
        public void Destroy()
        {
        }

        public void Dispose()
        {
        }

        private ReaderException NotConnected()
        {
            return new ReaderException($"No RFID reader answers at {mUri}");
        }
    }

    /// <summary>
    /// The error a reader operation fails with.
    /// </summary>
    public class ReaderException : Exception
    {
        public ReaderException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// One tag seen during a read.
    /// </summary>
    public class TagReadData
    {
        /// <summary>
        /// The tag's EPC as hex text.
        /// </summary>
        public string EpcString { get; }
    }

    /// <summary>
    /// Air protocols; only the value the callers name is listed.
    /// </summary>
    public enum TagProtocol
    {
        GEN2
    }

    /// <summary>
    /// Restricts which tags a read plan reports.
    /// </summary>
    public interface TagFilter
    {
    }

    /// <summary>
    /// What the reader does during a read. No reader is attached, so the plans keep nothing.
    /// </summary>
    public abstract class ReadPlan
    {
    }

    /// <summary>
    /// Reads one protocol on the given antennas.
    /// </summary>
    public class SimpleReadPlan : ReadPlan
    {
        public SimpleReadPlan(ICollection<int> antennas, TagProtocol protocol, TagFilter filter, int weight)
        {
        }
    }

    /// <summary>
    /// Several plans that share the read time by weight.
    /// </summary>
    public class MultiReadPlan : ReadPlan
    {
        public MultiReadPlan(ICollection<ReadPlan> plans)
        {
        }
    }
}
