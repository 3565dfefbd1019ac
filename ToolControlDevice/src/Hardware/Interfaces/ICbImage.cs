using System;
using System.Collections.Generic;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolControlDevice.Hardware.Interfaces
{
    public interface IImageEventProvider
    {
        event Action<int, byte[]> ImagePieceReceivedEvent;
        event Action<int>  ImageSetCompleteEvent;
    }

    public interface IStitchedImageSetProvider
    {
        event Action<IEnumerable<DrawerImageData>> ImageSetCompleted;
    }

    public interface IToolDetectEventProvider
    {
        event Action<int, ToolDetectionRoiData>  ToolDetectionReceivedEvent;
        event Action<int, TagDetectionRoiData>   TagDetectionReceivedEvent;
    }

    public interface IToolDetectionSummaryEventProvider
    {
        event Action<ToolDetectionSummaryData>  ToolDetectionSummaryEvent;
    }
}
