// Stand-in for the listener on a Zebra barcode scanner, which works through the scanner maker's
// SDK; neither is on this machine. Making it fails as with no scanner attached, which the login
// scan manager logs and skips.
using System;
using Microsoft.Practices.Composite.Events;

namespace ToolControlGUI.HardwareInterfaces.Zebra
{
    public class Zebra : IDisposable
    {
        public Zebra(IEventAggregator eventManager)
        {
            throw new NotSupportedException("No Zebra scanner SDK");
        }

        public void Dispose()
        {
        }
    }
}
