/*
 * Parses a camera's tool-detection payload into a drawer number and region signatures: a 2-byte
 * little-endian drawer followed by 44-byte records, each a 16-bit region id, a 16-bit partial flag
 * and ten 4-byte colour entries read as hue, saturation, intensity, percent.
 */
#region Using directives

using System;
using System.Collections.Generic;

#endregion

namespace ToolControlDevice.Hardware.CameraBoard
{
    public class ToolDetectionRoiData
    {
        private const int BYTES_PER_REGION_SIGNATURE = 44;
        public const int NUM_COLORS_PER_SIGNATURE = 10;

        public int Drawer;
        public List<SignatureData> Signatures;
        

        public ToolDetectionRoiData(byte[] payload)
        {
            var payloadIndex = 0;
            Drawer = ( payload[ payloadIndex++ ])|( payload[ payloadIndex++ ] << 8);
            // The record count divides the whole payload length by 44, e.g. 90 bytes give 2
            // records.
            var nSignatures = payload.Length / BYTES_PER_REGION_SIGNATURE;
            Signatures = new List<SignatureData>( nSignatures );
            for ( var signatureIndex = 0; signatureIndex < nSignatures; signatureIndex++ )
            {
                try
                {
                    var signatureData = new SignatureData( NUM_COLORS_PER_SIGNATURE );

                    signatureData.CameraRegionID = payload[ payloadIndex++ ]|( payload[ payloadIndex++ ] << 8 );
                    // Any non-zero 16-bit value marks the signature as partial.
                    signatureData.Partial = ( ( payload[ payloadIndex++ ]|( payload[ payloadIndex++ ] << 8 ) ) != 0 );
                    for ( var colorIndex = 0; colorIndex < NUM_COLORS_PER_SIGNATURE; colorIndex++ )
                    {
                        var colorData = new ColorData( payload[ payloadIndex++ ], payload[ payloadIndex++ ], payload[ payloadIndex++ ], payload[ payloadIndex++ ] );
                        // Entries with a percent of 0 are skipped, so a signature may carry fewer
                        // than ten colours.
                        if ( colorData.Percent > 0 )
                        {
                            signatureData.Colors.Add( colorData );
                        }
                    }
                    Signatures.Add( signatureData );
                }
                catch ( Exception ex )
                {
                    // A record that fails to parse is logged with the loop position and left out;
                    // the constructor itself does not throw for it.
                    Common.Log.Write( ex);
                    Common.Log.Write( $"debug payloadIndex {payloadIndex} nRois {nSignatures} i {signatureIndex} " ); 
                }
            }
        }
    }
}
