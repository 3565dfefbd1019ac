using System;
using System.ServiceModel.Description;
using ToolControlSystem.Interfaces;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The devices and admin clients reach the central service through these contracts: the duplex
    /// device contract (which takes in the admin and drop-off contracts and answers through its
    /// callback) and the streaming contract. WCF builds each into one contract description.
    /// </summary>
    public class ToolControlSystemWcfTests
    {
        [Theory]
        [InlineData(typeof(IDeviceService), typeof(IDeviceServiceCallback))]
        [InlineData(typeof(IFileStreamService), null)]
        public void ServiceContractLoadsWithUniqueOperations(Type contract, Type callback)
        {
            ContractDescription description = ContractDescription.GetContract(contract);

            Assert.Equal(callback, description.CallbackContractType);
            Assert.All(description.Operations, o => Assert.NotEmpty(o.Faults));
        }
    }
}
