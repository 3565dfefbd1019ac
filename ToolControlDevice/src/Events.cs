/*
 * Declares the message types passed through the Composite Application Library event aggregator,
 * with one class per message, each fixing the payload type that its publishers and subscribers
 * share. The classes are nested in Events and add no members of their own. The generic base
 * supplies Publish and Subscribe, and each class acts as the key that GetEvent resolves to one
 * shared instance.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlDevice.Hardware;
using ToolControlDevice.Hardware.Toolbox;
using ToolControlDevice.Login;
using ToolControlGUI.Printer;
using ToolControlSystem.Wcf;

namespace ToolControlDevice
{
public class Events
{
    public class LogInScanRouteRequestEvent : CompositePresentationEvent<LogInScanRouteRequest> 
    {	
        
    }
    public class LogInRequestEvent : CompositePresentationEvent<WcfEmployee>
    {	
        
    }
	
	public class LogInStartEvent : CompositePresentationEvent<WcfEmployee>
    {
	}
	
	public class LogInCompleteEvent : CompositePresentationEvent<LogInCompleteData>
	{
	}
    
    /// <summary>
    /// With an object payload the type puts no constraint on what data, if any, is sent with the
    /// signal.
    /// </summary>
    public class LogOutStartEvent : CompositePresentationEvent<object>
    {      

    }

    public class LogOutCompleteEvent : CompositePresentationEvent<object>
    {  
        
    }

    public class RfidHardwareReadyForLogout : CompositePresentationEvent<object>
    {

    }
    
    public class SoftwareUpdatePendingEvent : CompositePresentationEvent<String> { }
	
	public class BatteryStatusUpdatedEvent : CompositePresentationEvent<Hardware.BatteryStatus.BatteryControlStatus>
	{
	}
		
	public class DrawerTrainingSignaturesUpdatedEvent : CompositePresentationEvent<int> { }
	
	public class InvalidateCachedPocketsForDrawerDataEvent : CompositePresentationEvent<int> { }

    public class ChangeDeviceOperatingModeEvent : CompositePresentationEvent<DeviceOperatingModes> { };

    /// <summary>
    /// The payload type is nested in ToolDetectionMonitor, so subscribers depend on that class.
    /// </summary>
    public class ToolDetectionDataProcessingCompleteEvent : CompositePresentationEvent<ToolDetectionMonitor.ToolBoxDrawerProcessingCompleteEventData> { }

    /// <summary>
    /// The payload is a whole list of printer configurations, not a single entry.
    /// </summary>
    public class PrintersUpdateEvent : CompositePresentationEvent<List<PrinterConfig>> { }

    public class SpontaneousUnlockedEvent : CompositePresentationEvent<object> { }
}
}
