/*
 * Fetches the license file for a GUI type through the shared FileGetter, acting as the IFileGetter
 * that describes a LicenseFile request and parses what comes back. ProcessStream deserializes the
 * XML and keeps the license only when its signature verifies, so mLicenseInfo is null before any
 * fetch and after a bad one. LicenseInfo runs the getter only while nothing is cached, and
 * ForceGetFromService runs it again with ForceServiceUpdate turned on for that call.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using ToolControlGUI.Shared.FileManagement;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;


namespace ToolControlGUI.Licensing
{
    public class LicenseGetter : IFileGetter
    {
        private LicenseInfo mLicenseInfo;

        public IFileStreamService StreamInterface { get; }
        public WcfFileTransferRequest FileInfo { get; internal set; }
        public bool ExtractFromZip { get; }
        public bool ForceServiceUpdate { get; private set; }
        public bool LocalSaveOverride { get; }

        public bool DownloadedFromService { get; private set; }


        public LicenseInfo LicenseInfo
        {
            get
            {
                // Reset on every read, so after a cached read the flag reports false;
                // ExecuteGetter's result is stored only when a fetch actually runs.
                DownloadedFromService = false;
                if (mLicenseInfo == null)
                {
                    DownloadedFromService = FileGetter.ExecuteGetter(this);
                }
                return mLicenseInfo;
            }
        }


        public LicenseInfo ForceGetFromService()
        {
            // Restoring the previous value keeps the constructor's per-GUI choice for any later
            // fetch through this instance.
            var original = ForceServiceUpdate;
            ForceServiceUpdate = true;
            DownloadedFromService = FileGetter.ExecuteGetter(this);
            ForceServiceUpdate = original;
            return mLicenseInfo;
        }


        public LicenseGetter(IFileStreamService streamInterface, GuiTypes guiType)
        {
            StreamInterface = streamInterface;
            // Only AdminClient sets ForceServiceUpdate and LocalSaveOverride; any unlisted GUI
            // type throws.
            switch (guiType)
            {
                case GuiTypes.AdminClient:
                    ForceServiceUpdate = true;
                    LocalSaveOverride = true;
                    break;
                case GuiTypes.ToolCrib:
                case GuiTypes.Device:
                case GuiTypes.Portal:
                case GuiTypes.ToolKiosk:
                    ForceServiceUpdate = false;
                    LocalSaveOverride = false;
                    break;
                default:
                    throw new NotImplementedException();
            }
            FileInfo = new WcfFileTransferRequest()
            {
                Type = FileTypes.LicenseFile
            };

        }


        public Stream GetStream()
        {
            return null;
        }

        public void ProcessStream(Stream theStream)
        {
            // Rewinds before parsing, which requires a seekable stream.
            theStream.Seek(0, SeekOrigin.Begin);
            var serializer = new XmlSerializer(typeof(LicenseInfo));
            var license = (LicenseInfo)serializer.Deserialize(theStream);
            if (LicensingHelper.VerifyLicenseSignature(license))
            {
                mLicenseInfo = license;
            }
            else
            {
                Common.Log.Write("Invalid license");
                mLicenseInfo = null;
            }
        }

        public void Cleanup()
        {
        }
    }


}
