/*
 * Parses a camera's tag-detection payload: a 2-byte little-endian drawer number followed by
 * 44-byte region records, each a 32-bit region id and five code/count pairs of 32-bit
 * little-endian integers. Candidates whose count is zero or negative are dropped, so a region can
 * hold fewer than five.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlDevice.Hardware.CameraBoard {
    public class TagDetectionRoiData
    {
        private const int BYTES_PER_TAG_REGION = 44;
        public const int NUM_TAGS_REPORTED_PER_REGION = 5;

        public int Drawer;
        public List<TagRegionData> TagData;

        public TagDetectionRoiData( byte[] payload )
        {
            try
            {    
                // Bytes left over after the header that don't fill a whole record are ignored;
                // e.g. a 95-byte payload gives (95 - 2) / 44 = 2 regions.
                var nSignatures = ( payload.Length - 2 ) / BYTES_PER_TAG_REGION;
                var payloadIndex = 0;
                // Low byte first: bytes 0x03, 0x00 give drawer 3.
                Drawer = ( payload[ payloadIndex++ ] ) | ( payload[ payloadIndex++ ] << 8 );
                TagData = new List<TagRegionData>( nSignatures );
                for ( var signatureIndex = 0; signatureIndex < nSignatures; signatureIndex++ )
                {
                    var tagData = new TagRegionData();

                    // The fourth byte lands in the sign bit, so a top byte of 0x80 or more yields
                    // a negative int.
                    tagData.CameraRegionId = payload[ payloadIndex++ ]|( payload[ payloadIndex++ ] << 8 )|( payload[ payloadIndex++ ] << 16 )|( payload[ payloadIndex++ ] << 24 );
                    for ( var codeIndex = 0; codeIndex < NUM_TAGS_REPORTED_PER_REGION; codeIndex++ )
                    {
                        var tagCandidate = new TagCandidate();
                        tagCandidate.Code = payload[ payloadIndex++ ]|( payload[ payloadIndex++ ] << 8 )|( payload[ payloadIndex++ ] << 16 )|( payload[ payloadIndex++ ] << 24 );
                        tagCandidate.Count = payload[ payloadIndex++ ]|( payload[ payloadIndex++ ] << 8 )|( payload[ payloadIndex++ ] << 16 )|( payload[ payloadIndex++ ] << 24 );
                        // A negative count also fails this test, so such candidates are skipped
                        // too.
                        if ( tagCandidate.Count > 0 )
                        {
                            tagData.TagCandidates.Add( tagCandidate );
                        }
                    }
                    TagData.Add(tagData);
                }
            }
            catch ( Exception ex)
            {
                Common.Log.Write(ex);
                // Rethrown after logging; a payload shorter than the two header bytes fails here.
                throw;
            }
        }
    }

    public class TagRegionData
    {
        public int CameraRegionId;
        public List<TagCandidate> TagCandidates;

        public TagRegionData()
        {
            TagCandidates=new List<TagCandidate>(TagDetectionRoiData.NUM_TAGS_REPORTED_PER_REGION);
        }

        public string LogInfoHex()
        {
            // Lists candidates as hex code and decimal count, e.g. code 255 with count 3 prints
            // "FF/3"; zero counts are filtered again for lists filled elsewhere.
            return string.Join("; ", TagCandidates.Where(tc => tc.Count > 0).Select(tc =>($"{tc.Code:X}/{tc.Count}")));
        }
    }

    public class TagCandidate
    {
        public int Code;
        public int Count;
    }
}
