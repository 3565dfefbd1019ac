/*
 * Requests the service log for a date range as a file stream; all transfer work is done by
 * ServiceStreamGetter.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.ServiceInterface
{
    public class ServiceLogGetter : ServiceStreamGetter
    {
        /// <summary>
        /// The start and end dates go straight into the request without checks.
        /// </summary>
        public ServiceLogGetter(IFileStreamService streamInterface, DateTime startDate, DateTime endDate) 
            : base(streamInterface, new WcfFileTransferRequest { Type = FileTypes.ServiceLog, StartTime = startDate, EndTime = endDate})
        {
         }
    }
}
