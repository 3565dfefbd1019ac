/*
 * Wraps one camera board reached through a HardwareInterface. Commands come from a provider and
 * are sent through a CommunicationRetryer, and incoming messages are turned into events that carry
 * CameraId. One provider at a time is kept as the active command: a ResponseCmd message is offered
 * to it, and a match marks the retryer successful and finishes the provider. Retry failure also
 * finishes the provider. A dropped connection starts reconnecting at once. DrawerImageData parses
 * a drawer image payload of header bytes followed by JPEG data into a bitmap.
 */
using System;
using System.Drawing;
using Common;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.CameraBoard {
    public class CameraHW : Interfaces.IHardwareCommandExecuter, IDisposable, Interfaces.IImageEventProvider, Interfaces.IToolDetectEventProvider
    {
        /// <summary>
        /// Handed to the CommunicationRetryer together with a "Camera N" label; nothing else here
        /// reads it.
        /// </summary>
        const int COMMAND_RETRY_ATTEMPTS = 1;

        #region Public Event Handlers

        /// <summary>
        /// Each event passes CameraId first, so one handler can serve several cameras; archive JPEG
        /// pieces are passed on unparsed.
        /// </summary>
        public event Action<int, byte[]> ImagePieceReceivedEvent;
        public event Action<int> ImageSetCompleteEvent;
        /// <summary>
        /// Tool and tag detection payloads are parsed into their data objects inside the
        /// MessageReceived handler, before the event is raised.
        /// </summary>
        public event Action<int, ToolDetectionRoiData> ToolDetectionReceivedEvent;
        public event Action<int, TagDetectionRoiData> TagDetectionReceivedEvent;

        #endregion Public Event Handlers

        #region Private Class Members

        /// <summary>
        /// The command waiting for a response; set when a command is sent, cleared when a matching
        /// response arrives or the retryer reports failure.
        /// </summary>
        private Interfaces.IHardwareCommandProvider mActiveCommandProvider;

        private HardwareInterface mHardwareInterface;
        private CommunicationRetryer mRetryMonitor;

        #endregion Private Class Members

        #region Public Attributes

        public int CameraId { get; private set; }

        #endregion Public Attributes

        #region Public Methods

        /// <summary>
        /// Subscribes at once, so messages and connection changes are handled from construction on;
        /// the "Camera N" label matches the DeviceID later given to providers.
        /// </summary>
        public CameraHW( HardwareInterface hwInterface, int cameraId )
        {
            this.CameraId = cameraId;
            this.mHardwareInterface = hwInterface;
            this.mRetryMonitor = new CommunicationRetryer( COMMAND_RETRY_ATTEMPTS, string.Format( "Camera {0}", cameraId ) );
            this.mHardwareInterface.ConnectionChangedEvent += OnHardwareInterfaceConnectionChanged;
            this.mHardwareInterface.MessageReceived += OnHardwareInterfaceMessageReceived;
        }

        /// <summary>
        /// Clears the active provider without calling Finished on it, then unsubscribes before
        /// disposing the interface so no late message reaches this object; the interface passed in
        /// is disposed here, so CameraHW owns it.
        /// </summary>
        public void Dispose()
        {
            this.mActiveCommandProvider = null;

            if( this.mRetryMonitor != null )
            {
                this.mRetryMonitor.Dispose();
                this.mRetryMonitor = null;
            }

            if( this.mHardwareInterface != null )
            {
                this.mHardwareInterface.ConnectionChangedEvent -= OnHardwareInterfaceConnectionChanged;
                this.mHardwareInterface.MessageReceived -= OnHardwareInterfaceMessageReceived;
                this.mHardwareInterface.Dispose();
                this.mHardwareInterface = null;
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Makes the provider the active one and stamps it with the "Camera N" label before its
        /// command, payload and timeout go to the private overload.
        /// </summary>
        public void SendCommandToDevice(ToolControlDevice.Hardware.Interfaces.IHardwareCommandProvider provider)
        {
            this.mActiveCommandProvider = provider;
            this.mActiveCommandProvider.DeviceID = String.Format( "Camera {0}", this.CameraId );
            SendCommandToDevice(provider.GetHardwareCommand(), provider.GetCommandPayload(), provider.TimeoutMillisecs);
        }

        private void SendCommandToDevice(HardwareCommands command, byte[] payload, int timeoutMillisecs)
        {
            // The send is passed as a lambda, so the retryer decides when to invoke it; success is
            // reported through CommandWasSuccessful in the ResponseCmd case, and failure comes
            // back through OnRetryMonitorFailed.
            this.mRetryMonitor.SendCommandWithRetry(() => this.mHardwareInterface.CommandSend( command, payload ),
                                                    OnRetryMonitorFailed,
                                                    timeoutMillisecs          );
        }

        private void OnRetryMonitorFailed()
        {
            Common.Log.Write( Common.Log.Type.Error, "Retry monitor failed" );
            CompleteCommandProvider();
        }

        /// <summary>
        /// The field is cleared before Finished runs, so if Finished sends the next command through
        /// SendCommandToDevice, that new provider is not wiped out afterwards.
        /// </summary>
        private void CompleteCommandProvider()
        {
            var providerToComplete = this.mActiveCommandProvider;
            this.mActiveCommandProvider = null;
            providerToComplete?.Finished();
        }

        private void OnHardwareInterfaceMessageReceived( HardwareCommands command, byte[] payload )
        {
            switch( command )
            {
                case HardwareCommands.DrawerROIData:
                    ToolDetectionReceivedEvent?.Invoke( this.CameraId, new ToolDetectionRoiData( payload ) );
                    break;
                // Recognized but raises no event and leaves the active provider untouched.
                case HardwareCommands.CAM_Image_Capture_No_ROI:

                    break;
                case HardwareCommands.ArchiveImageTransferComplete:
                    ImageSetCompleteEvent?.Invoke( this.CameraId );
                    break;
                case HardwareCommands.ArchiveJPEG:
                    ImagePieceReceivedEvent?.Invoke( this.CameraId, payload );
                    break;
                case HardwareCommands.ReportTagData:
                    this.TagDetectionReceivedEvent?.Invoke( this.CameraId, new TagDetectionRoiData( payload ) );
                    break;
                case HardwareCommands.ResponseCmd:
                    //If this is an ACK or NACK, or it's a response to a command that's waiting for the response 
                    if( this.mActiveCommandProvider != null ) {
                        // ProcessResponse decides whether the payload answers its command; a
                        // non-matching response leaves the provider active and the retryer still
                        // waiting.
                        var isMatch = this.mActiveCommandProvider.ProcessResponse(payload);

                        if (isMatch) {
                            this.mRetryMonitor.CommandWasSuccessful();
                            CompleteCommandProvider();
                        }
                    } else {
                        Common.Log.Write( Common.Log.Type.Warning, "Unexpected response received: " + payload.ToHexString() ); //Commands may be processed faster than the expected sequence.
                    }

                    break;
                default:
                    break;
            }
        }

        private void OnHardwareInterfaceConnectionChanged( object sender, Boolean isConnected )
        {
            Common.Log.Write( String.Format( "Camera {0} is connected: {1}", this.CameraId, isConnected ) );
            if( !isConnected ) {
                //Aggressively keep trying to connect.
                this.mHardwareInterface.StartConnecting();
            }
        }
        #endregion Private Methods
    }

    /// <summary>
    /// One decoded drawer image with its drawer number, whether it shows the drawer closed, and a
    /// vertical offset.
    /// </summary>
    public class DrawerImageData {
        public Bitmap DecodedImage;
        public Int32 YOffset;
        public Int32 Drawer;
        public Boolean IsClosedImage;

        /// <summary>
        /// Built from an already decoded bitmap: YOffset is 0 and the bitmap is kept by reference,
        /// not copied.
        /// </summary>
        public DrawerImageData( Bitmap bitmap, Int32 drawer, Boolean isClosed ) {
            this.YOffset = 0;
            this.DecodedImage = bitmap;
            this.Drawer = drawer;
            this.IsClosedImage = isClosed;
        }

        /// <summary>
        /// Payload layout: byte 0 is the drawer, byte 1 is the closed flag (only the value 1 counts
        /// as closed), bytes 2-3 are YOffset in little-endian order, byte 4 is skipped, and JPEG
        /// data runs from byte 5 to the end; a short payload or unreadable image throws.
        /// </summary>
        public DrawerImageData( Byte[] payload )
        {
            int ptr = 0;

            this.Drawer = payload[ ptr++ ];
            this.IsClosedImage = payload[ ptr++ ] == 1;
            this.YOffset = payload[ ptr++ ] + ( payload[ ptr++ ] << 8 );
            // Turns the unsigned 16-bit value into a signed one: bytes 0xFE, 0xFF give 65534,
            // which becomes 65534 - 65536 = -2.
            if( YOffset > 32767 )
            {
                YOffset -= 0x10000;
            }
            int reserved = payload[ ptr++ ];

            //payload[ptr] is start of JPEG image
            using( var ms = new System.IO.MemoryStream( payload, ptr, payload.Length - ptr ) ) {
                using( var img = Image.FromStream( ms ) ) {
                    // Copies into a new Bitmap because an image from Image.FromStream needs its
                    // stream kept open; the copy stays valid after the MemoryStream is disposed.
                    this.DecodedImage = new Bitmap( img );
                }
            }

            //Setting the resolution from the jpeg image header causes excessive logging and a bit of a memory leak
            //Instead, tell everyone the image is probably 96 dpi
            this.DecodedImage.SetResolution( 96, 96 );
        }
    }
}
