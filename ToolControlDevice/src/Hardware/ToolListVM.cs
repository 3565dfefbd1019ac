using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase.DisplayClasses;
using ToolControlDevice.StateManagers;
using ToolControlGUI;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.Verifications;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware
{
    /// <summary>
    /// The device's tool inventory list (the state managers' ToolListManager): every tool of the
    /// device location, filtered to the logged-in employee while ShowCurrentUser is on.
    /// </summary>
    public class ToolListVM : AbstractToolDisplayListVM
    {
        public ToolListVM(IMediator mediator) : base(mediator, mediator.CurrentEmployee, mediator.DeviceLocation.Id)
        {
            mInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Subscribe(OnCurrentEmployeeUpdated);
        }

        /// <summary>
        /// The list follows the logged-in employee, so "current user" shows whoever uses the device.
        /// </summary>
        private void OnCurrentEmployeeUpdated(WcfEmployee employee)
        {
            Employee = employee;
            Refresh();
        }

        /// <summary>
        /// On a device, issue and return verifications are asked when the hardware detects the
        /// change; on demand only the ones declined before remain.
        /// </summary>
        protected override IEnumerable<ToolDisplay> VerificationOnDemandCandidates(int? employeeId)
        {
            return Tools.Where(t => t.IsVerificationPreviouslyDeclinedIssueCandidate(employeeId) || t.IsVerificationPreviouslyDeclinedReturnCandidate(employeeId));
        }

        protected override void HandleOnDemandConfirmVerificationRequest()
        {
            var requests = VerificationOnDemandCandidates(GetShownEmployeeId())
                .GetVerificationRequests(new List<VerificationType> { VerificationType.PreviouslyDeclined_Issue, VerificationType.PreviouslyDeclined_Return }, GetShownEmployeeId());
            new ToolVerificationManager(mInfo, requests, vm => vm.Launch(), null, null, finishType => Refresh());
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<CurrentEmployeeUpdatedEvent>().Unsubscribe(OnCurrentEmployeeUpdated);
            base.Dispose();
        }
    }
}
