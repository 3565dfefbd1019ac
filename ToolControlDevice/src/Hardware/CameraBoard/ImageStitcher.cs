#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using ToolControlDevice.Hardware.Interfaces;

#endregion

namespace ToolControlDevice.Hardware.CameraBoard {
    /// <summary>
    /// Collects image pieces from every camera and, once each camera has reported its set complete,
    /// joins the pieces into one bitmap per drawer. All state is guarded by one lock because camera
    /// callbacks can arrive on different threads.
    /// </summary>
    public class ImageStitcher : IStitchedImageSetProvider {
        #region Fields

        /// <summary>
        ///     Lock object to protect simulataneous callbacks from multiple cameras
        /// </summary>
        private readonly object mLockFlag = new object();

        /// <summary>
        ///     Set of ImagePieceQueue - collects each camera's data as the received callbacks supply data
        /// </summary>
        private readonly Queue<byte[]>[] mImagePieceQueueSet;

        /// <summary>
        ///     The complete flags representing the readyness of the images to stitch the complete set.
        /// </summary>
        private readonly bool[] mTransferCompleteFlags;

        /// <summary>
        ///     The camera count
        /// </summary>
        private readonly int mCameraCount;

        /// <summary>
        ///     List of camera objects, so that we can manage the quantity of cameras that we support per drawer
        /// </summary>
        private readonly List<IImageEventProvider> mCameras;

        #endregion

        #region Events

        /// <summary>
        /// Raised inside the lock, so handlers run while further camera callbacks wait; a handler
        /// that blocks holds up every camera.
        /// </summary>
        public event Action<IEnumerable<DrawerImageData>> ImageSetCompleted;

        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImageStitcher" /> class.
        /// </summary>
        /// <param name="cameras">The cameras.</param>
        public ImageStitcher(IEnumerable<IImageEventProvider> cameras) {
            mCameras = cameras.ToList();
            mCameraCount = mCameras.Count;

            // make enough lanes to maintain failure consistency
            mTransferCompleteFlags = new bool[mCameraCount];

            // make enough capture bins to accommodate received data
            mImagePieceQueueSet = new Queue<byte[]>[mCameraCount];
            // Queue index is camera id minus one, so ids 1 to the camera count map to slots 0 to
            // count minus one.
            for (var i = 0; i < mCameraCount; i++) {
                mImagePieceQueueSet[i] = new Queue<byte[]>();
            }

            // connect to all cameras and start capturing
            foreach (var camera in mCameras) {
                camera.ImagePieceReceivedEvent += OnCameraImageReceived;
                camera.ImageSetCompleteEvent += OnCameraImageSetCompleteEvent;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Unhooks from the cameras before clearing, so no callback can refill a queue after it is
        /// cleared.
        /// </summary>
        public void Dispose() {
            foreach (var camera in mCameras) {
                camera.ImagePieceReceivedEvent -= OnCameraImageReceived;
                camera.ImageSetCompleteEvent -= OnCameraImageSetCompleteEvent;
            }
            foreach (var queue in mImagePieceQueueSet) {
                queue.Clear();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        ///     Called when [image received].
        /// </summary>
        /// <param name="cameraId">The camera identifier.</param>
        /// <param name="imageData">The image data.</param>
        private void OnCameraImageReceived(int cameraId, byte[] imageData) {
            lock (mLockFlag) {
                // Ids outside 1 to the camera count are dropped with a log entry; an id of 0 would
                // otherwise index slot -1.
                if (cameraId < 1 || cameraId > mCameraCount) {
                    Common.Log.Write(Common.Log.Type.LOG, $"Received invalid camera id {cameraId} > mCameraCount {mCameraCount}");
                    return;
                }
                // capture the image to the data store that corresponds to the camera id (ranges from 1 ... mCameraCount).
                mImagePieceQueueSet[cameraId - 1].Enqueue(imageData);
            }
        }

        /// <summary>
        ///     Called when [camera image set complete].
        /// </summary>
        /// <param name="cameraId">The camera identifier.</param>
        private void OnCameraImageSetCompleteEvent(int cameraId) {
            lock (mLockFlag) {
                if (cameraId < 1 || cameraId > mCameraCount) {
                    Common.Log.Write(Common.Log.Type.LOG, $"Received invalid camera id {cameraId} > mCameraCount {mCameraCount}");
                    return;
                }
                // A camera that reports complete twice before the others stays flagged true; the
                // set is stitched only when every flag is set.
                mTransferCompleteFlags[cameraId - 1] = true;
                var readyToStitch = true;
                for (var i = 0; i < mCameraCount; i++) {
                    if (!mTransferCompleteFlags[i]) {
                        readyToStitch = false;
                    }
                }
                if (readyToStitch) {
                    Common.Log.Write($"debug : Set complete, beginning stitch");
                    // Stitching runs before the reset below, since it dequeues from the same
                    // queues the reset then clears.
                    var stitchedBitmaps = StitchAllImagesForCurrentSet();

                    // Flags and queues are cleared even when the stitch aborted on mismatched
                    // counts, so a bad set is discarded rather than carried into the next one.
                    for (var i = 0; i < mCameraCount; i++) {
                        mTransferCompleteFlags[i] = false;
                        mImagePieceQueueSet[i].Clear();
                    }
                    ImageSetCompleted?.Invoke(stitchedBitmaps);

                }
            }
        }

        /// <summary>
        /// Stitches all images for current set.
        /// </summary>
        /// <returns>Sequence of Image objects</returns>
        private IEnumerable<DrawerImageData> StitchAllImagesForCurrentSet() {
            // make sure there are the same number of images in each queue
            var setCount = mImagePieceQueueSet[0].Count;
            // Each output image takes exactly one piece from every camera, so unequal queue
            // lengths mean the pieces cannot be paired; the whole set yields an empty list.
            for (var i = 1; i < mCameraCount; i++) {
                if (mImagePieceQueueSet[i].Count != setCount) {
                    Common.Log.Write(Common.Log.Type.LOG, "mImagePieceQueueSet counts do not match, aborting stitch");
                    return new List<DrawerImageData>();
                }
            }

            // dequeue one from each and combine until all are combined
            var stitchedBitmaps = new List<DrawerImageData>(setCount);
            // The nth piece from each camera is joined with the nth from the others, so pairing
            // relies on every camera sending drawers in the same order.
            for (var i = 0; i < setCount; i++) {
                var nextSetOfPieces = new List<byte[]>(mCameraCount);
                for (var j = 0; j < mCameraCount; j++) {
                    nextSetOfPieces.Add(mImagePieceQueueSet[j].Dequeue());
                }
                stitchedBitmaps.Add(StitchPiecesIntoBitmap(nextSetOfPieces));
            }
            return stitchedBitmaps;
        }

        /// <summary>
        /// Stitches the pieces into bitmap.
        /// </summary>
        /// <param name="imagePieces">The image pieces.</param>
        /// <returns>Image.</returns>
        private DrawerImageData StitchPiecesIntoBitmap(List<byte[]> imagePieces) {
            // Null or empty input gives a null entry in the result list rather than an exception.
            if (imagePieces == null || imagePieces.Count == 0) {
                Common.Log.Write(Common.Log.Type.LOG, "Got no imagePieces to stitch");
                return null;
            }
            var decodedImageList = imagePieces.Select(ip => new DrawerImageData(ip)).ToList();

            // Height comes from the first piece only; taller pieces are cut to it.
            var resultYDimension = decodedImageList[0].DecodedImage.Height;
            // Width is the furthest right edge of any piece, using YOffset as the horizontal
            // position. Example: offsets 0 and 600 with width 640 give 1240.
            var resultXDimension = decodedImageList.Max(ip => ip.YOffset + ip.DecodedImage.Width);
            if (resultXDimension < 0) {
                resultXDimension = 0;
            }

            // there is some padding involved when decoding Bitmap data so ensure that the resultant image is a multiple of 4
            if (resultXDimension % 4 != 0) {
                // Rounds up to the next multiple of 4, e.g. 1241 becomes 1244.
                resultXDimension += 4 - (resultXDimension % 4);
            }
            
            var result = new Bitmap(resultXDimension, resultYDimension, decodedImageList[0].DecodedImage.PixelFormat);
            result.SetResolution(96.0F, 96.0F);
            using (var g = Graphics.FromImage(result)) {
                foreach (var decodedImage in decodedImageList) {
                    var xOffset = decodedImage.YOffset;
                    var sourceX = 0;
                    // A negative offset crops that many columns from the left of the piece instead
                    // of drawing outside the bitmap, e.g. offset -8 starts the source at column 8.
                    if (xOffset < 0) {
                        sourceX -= xOffset;
                        xOffset = 0;
                    }
                    g.DrawImage(decodedImage.DecodedImage, new Rectangle(xOffset, 0, decodedImage.DecodedImage.Width - sourceX, resultYDimension),
                        new Rectangle(sourceX, 0, decodedImage.DecodedImage.Width - sourceX, resultYDimension), GraphicsUnit.Pixel);
                }
            }

            // Drawer number and closed flag are taken from the first piece; the others are assumed
            // to match.
            var stitched = new DrawerImageData(result, decodedImageList[0].Drawer, decodedImageList[0].IsClosedImage);
            foreach (var decodedImage in decodedImageList) {
                decodedImage.DecodedImage.Dispose();
            }
            return stitched;
        }

        #endregion
    }
}
