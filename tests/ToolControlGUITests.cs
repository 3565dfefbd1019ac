using System;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using ToolControlGUI;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.HardwareInterfaces.RFIDeas;
using ToolControlGUI.Licensing;
using ToolControlGUI.Locations.Templates;
using ToolControlGUI.ServiceInterface;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests
{
    public partial class ToolControlGUITests
    {
        // ---- badge scans ----

        [Fact]
        public void BadgeReadBecomesItsScanAndAShortReadIsRefused()
        {
            // A 26-bit card: a parity bit, facility code 12 (8 bits), card number 3456 (16 bits), a
            // parity bit; the reader hands the bits least significant byte first.
            int raw = (1 << 25) | (12 << 17) | (3456 << 1) | 1;
            byte[] idBytes = { (byte)raw, (byte)(raw >> 8), (byte)(raw >> 16), (byte)(raw >> 24) };
            var formatter = new BadgeFormatter(1, 1, 16, false, ":", 3, 5);

            UserScanData scan = formatter.GetScanData(idBytes, 26);

            Assert.Equal("012:03456", scan.ScanValue);
            Assert.Equal(UserScanSources.RfIdeasBadgeReader, scan.ScanSource);
            Assert.False(scan.RepeatedScan);
            Assert.Equal("03456", new BadgeFormatter(1, 1, 16, true, ":", 3, 5).GetScanData(idBytes, 26).ScanValue);
            // 12 bits leave no room for the 16-bit card number between the parity bits.
            Assert.Null(formatter.GetScanData(idBytes, 12));
        }

        // ---- licence and service faults ----

        /// <summary>
        /// The service's side of a call: it answers each call with the given reply, or throws the
        /// given fault.
        /// </summary>
        internal class ServiceStandIn : RealProxy
        {
            private readonly Func<IMethodCallMessage, object> mReply;

            public ServiceStandIn(Type contract, Func<IMethodCallMessage, object> reply) : base(contract)
            {
                mReply = reply;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object reply = mReply(call);
                return reply is Exception e ? new ReturnMessage(e, call) : new ReturnMessage(reply, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void UnsignedLicenceFromTheServiceLeavesTheAdminClientUnlicensed()
        {
            var licence = new LicenseInfo
            {
                CompanyName = "Acme",
                InstallationId = "ABCD",
                Products = new List<LicenseProductInfo> { new LicenseProductInfo { IsNotDemo = true, AllowServiceInstallation = true, SupportExpirationDate = "2099-01-01" } },
                Signature = Convert.ToBase64String(new byte[256])
            };
            var file = new MemoryStream();
            new XmlSerializer(typeof(LicenseInfo)).Serialize(file, licence);
            var service = new ServiceStandIn(typeof(IFileStreamService), call =>
            {
                Assert.Equal(nameof(IFileStreamService.PullFile), call.MethodName);
                Assert.Equal(FileTypes.LicenseFile, ((WcfFileTransferRequest)call.InArgs[0]).Type);
                return new MemoryStream(file.ToArray());
            });
            var getter = new LicenseGetter((IFileStreamService)service.GetTransparentProxy(), GuiTypes.AdminClient);

            LicenseInfo read = getter.LicenseInfo;

            Assert.True(getter.DownloadedFromService);
            Assert.Null(read);
            Assert.False(LicenseCheck.IsGuiTypeLicensed(read, GuiTypes.AdminClient));
        }

        [Fact]
        public void ServiceFaultBecomesItsConditionAndAValidationFaultItsErrors()
        {
            var fault = new FaultException<CustomFault>(new CustomFault(new ConditionInfo(ConditionCodes.FailedUpdate, ConditionLocations.Unknown)));
            var blankName = new ValidationError(3, ValidationErrorTypes.FieldCannotBeBlank, FieldTypes.Name);
            var refusal = new FaultException<CustomFault>(new CustomFault(new ConditionInfo(ConditionCodes.ValidationFailure, ConditionLocations.LocationTemplate), new[] { blankName }));
            var service = new ServiceStandIn(typeof(IAdminClientService), call => refusal);
            var info = new DeviceInfo(null) { ServiceInterface = (IAdminClientService)service.GetTransparentProxy() };

            // The device's own calls (connecting, joining) read the condition of the fault.
            Assert.Equal(ConditionCodes.FailedUpdate, ServiceOperationWrapper.TryServiceOp(() => throw fault));
            // An update the service refuses comes back with the service's validation errors.
            var refused = Assert.Throws<ToolControlValidationException>(() => new TemplateGuiUpdater(new WcfTemplateUpdate { Id = 3 }).SendUpdateToService(info));

            Assert.Equal(ConditionLocations.LocationTemplate, refused.Condition.Location);
            Assert.Equal(FieldTypes.Name, Assert.Single(refused.ValidationErrors).Field);
        }
    }
}
