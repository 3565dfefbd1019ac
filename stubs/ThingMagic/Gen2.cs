// Stand-in for ThingMagic.Gen2 of the MercuryAPI RFID reader SDK, which no package registry
// serves: the Gen2 protocol settings the tool-control parts write to the reader. Only the values
// the callers name are listed.
namespace ThingMagic
{
    public class Gen2
    {
        public enum Session
        {
            S1
        }

        public enum Tari
        {
            TARI_25US
        }

        public enum LinkFrequency
        {
            LINK250KHZ
        }

        public enum TagEncoding
        {
            M4
        }

        public enum Target
        {
            A
        }

        /// <summary>
        /// Lets the reader adjust Q itself.
        /// </summary>
        public class DynamicQ
        {
        }

        /// <summary>
        /// A fixed Q.
        /// </summary>
        public class StaticQ
        {
            public StaticQ(byte initialQ)
            {
            }
        }
    }
}
