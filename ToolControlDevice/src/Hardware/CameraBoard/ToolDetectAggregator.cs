#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.Interfaces;

#endregion

namespace ToolControlDevice.Hardware.CameraBoard {
    /// <summary>
    /// Combines colour signatures and tag readings per drawer across all cameras, emitting a
    /// summary once every camera has sent tool data for that drawer.
    /// </summary>
    public class ToolDetectAggregator : IToolDetectionSummaryEventProvider {
        #region Fields

        /// <summary>
        /// Drawers are numbered 1 to 14; readings for other drawer numbers are dropped.
        /// </summary>
        private const int DRAWER_COUNT = 14;

        /// <summary>
        ///     Lock object to protect simulataneous callbacks from multiple cameras
        /// </summary>
        private readonly object mLockFlag = new object();

        /// <summary>
        ///     Set of ImagePieceQueue - collects each camera's data as the received callbacks supply data
        /// </summary>
        private readonly Queue<ToolDetectionRoiData>[,] mDrawerCameraRegionsQueue;
        /// <summary>
        /// Tag readings are queued separately and never trigger a summary on their own; they are
        /// only picked up when tool data completes a drawer.
        /// </summary>
        private readonly Queue<TagDetectionRoiData>[,] mDrawerCameraTagQueue;
        
        /// <summary>
        ///     The camera count
        /// </summary>
        private readonly int mCameraCount;
        
        /// <summary>
        ///     List of camera objects, so that we can manage the quantity of cameras that we support per drawer
        /// </summary>
        private readonly List<IToolDetectEventProvider> mCameras;
        #endregion

        #region Events

        public event Action<ToolDetectionSummaryData> ToolDetectionSummaryEvent;

        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="ToolDetectAggregator" /> class.
        /// </summary>
        /// <param name="cameras">The cameras.</param>
        public ToolDetectAggregator(IEnumerable<IToolDetectEventProvider> cameras) {
            mCameras = cameras.ToList();
            mCameraCount = mCameras.Count;

            // make enough capture bins to accommodate received data
            mDrawerCameraRegionsQueue = new Queue<ToolDetectionRoiData>[DRAWER_COUNT, mCameraCount];
            mDrawerCameraTagQueue = new Queue<TagDetectionRoiData>[DRAWER_COUNT, mCameraCount];
            // One queue per drawer and camera, indexed as drawer minus one and camera id minus
            // one.
            for ( var di = 0; di < DRAWER_COUNT; di++ )
            {
                for ( var ci = 0; ci < mCameraCount; ci++ )
                {
                    mDrawerCameraRegionsQueue[ di, ci ] = new Queue<ToolDetectionRoiData>();
                    mDrawerCameraTagQueue[ di, ci ] = new Queue<TagDetectionRoiData>();
                }
            }

            // connect to all cameras and start capturing
            foreach (var camera in mCameras) {
                camera.ToolDetectionReceivedEvent += OnCameraToolDetectionReceivedEvent;
                camera.TagDetectionReceivedEvent += OnCameraTagDetectionReceivedEvent;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Unhooks first so no callback can enqueue into a queue after it is cleared.
        /// </summary>
        public void Dispose() {
            foreach (var camera in mCameras) {
                camera.ToolDetectionReceivedEvent -= OnCameraToolDetectionReceivedEvent;
                camera.TagDetectionReceivedEvent -= OnCameraTagDetectionReceivedEvent;
            }
            for ( var di = 0; di < DRAWER_COUNT; di++ )
            {
                for ( var ci = 0; ci < mCameraCount; ci++ )
                {
                    mDrawerCameraRegionsQueue[ di, ci ].Clear();
                    mDrawerCameraTagQueue[ di, ci ].Clear();
                }
            }
        }

        #endregion

        #region Private methods

        private void OnCameraTagDetectionReceivedEvent(int cameraId, TagDetectionRoiData tagData)
        {
            lock ( mLockFlag )
            {
                if ( cameraId < 1 || cameraId > mCameraCount )
                {
                    Common.Log.Write( Common.Log.Type.LOG, $"Received invalid camera id {cameraId} > mCameraCount {mCameraCount}" );
                    return;
                }
                // A null tag reading is logged with an empty drawer value rather than throwing.
                if ( tagData == null || tagData.Drawer < 1 || tagData.Drawer > DRAWER_COUNT )
                {
                    Common.Log.Write( Common.Log.Type.LOG, $"Received invalid drawer {tagData?.Drawer} from camera id {cameraId}" );
                    return;
                }
                mDrawerCameraTagQueue[ tagData.Drawer-1, cameraId-1 ].Enqueue(tagData);
             }
        }

        /// <summary>
        ///     Called when [camera tool detection received event].
        /// </summary>
        /// <param name="cameraId">The camera identifier.</param>
        /// <param name="toolData">The tool data.</param>
        private void OnCameraToolDetectionReceivedEvent(int cameraId, ToolDetectionRoiData toolData) {
            // The summary is built inside the lock but raised after it, so handlers do not block
            // camera callbacks.
            ToolDetectionSummaryData summaryData = null;
            lock ( mLockFlag ) {
                if ( cameraId < 1 || cameraId > mCameraCount )
                {
                    Common.Log.Write( Common.Log.Type.LOG, $"Received invalid camera id {cameraId} > mCameraCount {mCameraCount}" );
                    return;
                }
                if ( toolData == null || toolData.Drawer < 1 || toolData.Drawer > DRAWER_COUNT )
                {
                    Common.Log.Write( Common.Log.Type.LOG, $"Received invalid drawer {toolData?.Drawer} from camera id {cameraId}" );
                    return;
                }
                // capture the image to the data store that corresponds to the camera id (ranges from 1 ... mCameraCount).
                var drawerIndex = toolData.Drawer - 1;
                mDrawerCameraRegionsQueue[ drawerIndex, cameraId - 1 ].Enqueue(toolData);

                // A drawer is complete only when every camera has at least one queued tool reading
                // for it; extra readings from a fast camera wait for the next cycle.
                var fullCycleComplete = true;
                for ( var i = 0; i < mCameraCount; i++ )
                {
                    if ( mDrawerCameraRegionsQueue[ drawerIndex, i ].Count == 0 )
                    {
                        fullCycleComplete = false;
                    }
                }
                // check if all cameras have data available
                if ( fullCycleComplete )
                {
                    Common.Log.Write($"debug : Set complete, beginning combining");
                    // make the combined ToolDetectionData
                    summaryData = new ToolDetectionSummaryData(toolData.Drawer);
                    for ( var i = 0; i < mCameraCount; i++ )
                    {
                        var data = mDrawerCameraRegionsQueue[ drawerIndex, i ].Dequeue();
                        summaryData.Signatures.AddRange( data.Signatures );
                        // Tag data is optional per camera: if a camera sent none for this drawer,
                        // the summary simply lacks its tags, and the next queued tag reading stays
                        // for a later cycle.
                        if ( mDrawerCameraTagQueue[ drawerIndex, i ].Count>0 )
                        {
                            var tagdata = mDrawerCameraTagQueue[ drawerIndex, i ].Dequeue();
                            summaryData.TagData.AddRange(tagdata.TagData);
                        }
                    }
                }
            }

            if ( summaryData != null )
            {
                ToolDetectionSummaryEvent?.Invoke(summaryData);
            }
        }

        #endregion
    }
}
