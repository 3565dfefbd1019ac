using System;
using System.Collections.Generic;
using System.IO;

namespace ToolControlDevice.Hardware.Boot
{
    /// <summary>
    /// Used to read S1 and S2 records to be programmed/verified in the a device's flash
    /// </summary>
    public static class SFileParser
    {
        /// <summary>
        /// Given a file, read its S1, S2 and S3 records and return the address and
        /// data of each record as a payload
        /// </summary>
        /// <param name="sFileName"></param>
        public static IEnumerable<byte[]> ReadDataFromSFile(string sFileName)
        {
            // The file is opened read-only with shared read access, so other readers of the same
            // firmware file are not blocked while records are streamed out.
            using (FileStream fileStream = File.Open(sFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (StreamReader programStream = new StreamReader(fileStream))
            {
                string currentLine;
                while ((currentLine = programStream.ReadLine()) != null)
                {
                    // must have at least a character for the leader, record type 
                    // and count, and may have up to 8 bytes of address and 128 bytes 
                    // of payload, plus a checksum
                    if (currentLine.Length >= 4)
                    {
                        // Any line of four or more characters must start with 'S'; shorter lines
                        // are skipped without error.
                        if (currentLine[0] != 'S')
                            throw new FormatException(String.Format("Unexpected first character in download file line, was {0} instead of expected 'S'", currentLine[0]));

                        // S1, S2 and S3 carry 2, 3 and 4 address bytes. Every other record type,
                        // including headers and termination records, is skipped.
                        int addressBytes;
                        if (currentLine[1] == '1')
                            addressBytes = 2;
                        else if (currentLine[1] == '2')
                            addressBytes = 3;
                        else if (currentLine[1] == '3')
                            addressBytes = 4;
                        else
                            continue; // not an S record that we care about

                        byte lineChecksum = 0;
                        // The count covers the address, data and checksum bytes, and it is summed
                        // into the checksum like the bytes it covers.
                        byte count = (byte)((CharToHex((byte)currentLine[2]) << 4) + CharToHex((byte)currentLine[3]));
                        lineChecksum += count;
                        // The payload is always 4 address bytes plus the data. Example: an S1
                        // record with count 0x13 gives 19 - 2 + 4 - 1 = 20 bytes, which is 4
                        // address bytes and 16 data bytes.
                        int payloadSize = count - addressBytes + 4 /* bytes in our address variable */ - 1 /* remove the checksum byte */;
                        byte[] payload = new byte[payloadSize];
                        // A short address is right-aligned in the 4-byte buffer. For S2, bytes
                        // 0x01 0x23 0x45 land at indexes 1..3 and index 0 stays zero.
                        int addressMsb = 4 - addressBytes; // the index of the most significant byte in the 32-bit (4 byte) address
                        byte[] address = new byte[4];
                        for (int i = 0; i < addressBytes; i++, addressMsb++)
                            address[addressMsb] = (byte)((CharToHex((byte)currentLine[4 + i * 2]) << 4) + CharToHex((byte)currentLine[5 + i * 2]));

                        // the record may use fewer bytes for the address, but store all 4  
                        // that way we get the right byte order for storage into the 
                        // upload package (which expects 4 bytes)
                        int payloadOffset = 0;
                        // Walking from index 3 down to 0 writes the address least significant byte
                        // first. The zero padding bytes add nothing to the checksum.
                        for (int i = 3; i >= 0; i--)
                        {
                            payload[payloadOffset++] = (byte)address[i];
                            lineChecksum += address[i];
                        }

                        // Data starts after "S", the type digit, two hex digits of count and two
                        // hex digits per address byte. For S2 that is (3 + 2) * 2 = 10 characters.
                        int sRecordDataOffset = (addressBytes + 2 /* skip leader/type and count */) * 2 /* hex */;
                        // After this line the count holds only the data byte count. The checksum
                        // byte is read separately after the loop.
                        count -= (byte)(addressBytes + 1 /* checksum byte*/);
                        for (int i = 0; i < count; i++)
                        {
                            byte temp = (byte)((CharToHex((byte)currentLine[sRecordDataOffset]) << 4) + CharToHex((byte)currentLine[sRecordDataOffset + 1]));
                            sRecordDataOffset += 2;
                            payload[payloadOffset++] = temp;
                            lineChecksum += temp;
                        }

                        // A line shorter than its count implies runs past the end of the string
                        // and throws IndexOutOfRangeException, not FormatException.
                        byte fileLineCheckSum = (byte)((CharToHex((byte)currentLine[sRecordDataOffset]) << 4) + CharToHex((byte)currentLine[sRecordDataOffset + 1]));
                        lineChecksum += fileLineCheckSum; // they should cancel
                        // S-record checksums are the ones' complement of the byte sum, so the
                        // 8-bit sum of count, address, data and checksum must be 0xFF.
                        if (lineChecksum != 0xff)
                            throw new FormatException("Line checksum error");

                        // The file stays open until the caller finishes or disposes the
                        // enumeration.
                        yield return payload;
                    }
                }
            }
        }

        /// <summary>
        /// Convert a single hex digit ascii character into its integer value
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private static byte CharToHex(byte val)
        {
            // Only digits and uppercase A-F map correctly here, since 'A' - 55 = 10. Lowercase hex
            // or other characters give wrong values without any error.
            if (val > '9')
                return (byte)(val - 55);
            else
                return (byte)(val - '0');
        }
    }
}
