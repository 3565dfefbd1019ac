using ToolControlDevice.Hardware.RfidReader;
using System;

namespace ToolControlDevice.Hardware.Locker
{
    public interface ITagReader : IDisposable
    {
        RfidReadSet ReadTags(int millisecToRead);
        string GetReaderInfo();
        void ConfigureRegion();
        void SetConfiguration(RfidConfigSettings config);
        RfidConfigSettings CurrentSettings { get; }
    }
}
