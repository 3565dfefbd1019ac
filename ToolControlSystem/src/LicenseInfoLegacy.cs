/*
 * Holds license fields as plain settable properties and renders them for logging, one "Name =
 * value; " line per field. ExpirationDate is kept as a string, so this type neither parses nor
 * checks it.
 */
using System;
using System.Text;

namespace ToolControlSystem
{
    [Serializable]
    public class LicenseInfoLegacy
    {
        public string CompanyName { get; set; }
        public string CompanyLocation { get; set; }
        public string InstallationId { get; set; }
        public string ExpirationDate { get; set; }
        public int ToolCribInstancesMaximum { get; set; }

        public bool AdvancedFeaturesAllowed { get; set; }
        public string Signature { get; set; }

        public virtual string LogInfo()
        {
            StringBuilder strBldr = new StringBuilder();
            strBldr.AppendLine($"{nameof(CompanyName)} = {CompanyName}; ");
            strBldr.AppendLine($"{nameof(CompanyLocation)} = {CompanyLocation}; ");
            strBldr.AppendLine($"{nameof(InstallationId)} = {InstallationId}; ");
            strBldr.AppendLine($"{nameof(ExpirationDate)} = {ExpirationDate}; ");
            strBldr.AppendLine($"{nameof(ToolCribInstancesMaximum)} = {ToolCribInstancesMaximum}; ");
            strBldr.AppendLine($"{nameof(AdvancedFeaturesAllowed)} = {AdvancedFeaturesAllowed}; ");
            // The signature value itself is never logged, only whether one exists. A null or empty
            // signature adds no line at all.
            if (!string.IsNullOrEmpty(Signature))
            { strBldr.AppendLine("Signature present"); }
            return strBldr.ToString();
        }
    }
}
