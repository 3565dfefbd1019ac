/*
 * Wraps a ToolDetectData for training and verification screens. It holds the operator's absent or
 * wrong choice and a reported colour tag, and turns them into per-region signature data and tag
 * data. The constructor seeds the flags and the tag from the tool's current status.
 * GetSignatureData picks stored or fixed colours for each region according to the flags, and
 * GetTagData builds at most one tag candidate from the reported tag.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class ToolDetectDataDisplay : Common.NotifyPropertyChangedBase
    {
        public readonly ToolDetectData mDetectData;

        private bool mIsAbsent;
        public bool IsAbsent
        {
            get => mIsAbsent;
            set
            {
                mIsAbsent = value;
                // Absent and wrong exclude each other. Setting one true clears the other through
                // its property, which also raises that property's notification. Clearing a flag
                // leaves the other alone, so the two setters do not recurse.
                if(value) IsWrong = false;

                OnPropertyChanged("IsAbsent");
            }
        }

        private bool mIsWrong;
        public bool IsWrong
        {
            get => mIsWrong;
            set
            {
                mIsWrong = value;
                if(value) IsAbsent = false;

                OnPropertyChanged("IsWrong");
            }
        }

        public string DisplayName
        {
            get
            {
                // A pocket with no tool assigned shows the fixed untrained label.
                if(mDetectData.ToolData != null)
                    return $"{mDetectData.ToolData.MasterTool.PartNumber}: {mDetectData.ToolData.MasterTool.Description}";
                else                    
                    return "Untrained pocket";
            }
        }

        public string DisplayInfo => mDetectData?.DisplayName;


        public int ToolID => mDetectData.ToolData.ToolInfo.ID;

        public int? ExpectedColorTagData => mDetectData.ToolData.ToolInfo.ColorTag;

        private string mReportedColorTagString;
        public string ReportedColorTagString
        {
            get => mReportedColorTagString;
            set
            {
                mReportedColorTagString = value;
                // The text is read as hexadecimal, so "1F" gives 31. Text that does not parse,
                // including an empty string, sets the numeric tag to null.
                if (int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int tagData))
                    ReportedColorTagData = tagData;
                else
                    ReportedColorTagData = null;
                OnPropertyChanged("ReportedColorTagString");
            }
        }

        private int? mReportedColorTagData;
        public int? ReportedColorTagData
        {
            get => mReportedColorTagData;
            set
            {
                mReportedColorTagData = value;
                OnPropertyChanged("ReportedColorTagData");
            }
        }


        public ToolDetectDataDisplay(ToolDetectData detectData)
        {
            mDetectData = detectData;
            if (detectData.ToolData != null)
            {
                // Backing fields are set directly so construction raises no notifications. A tool
                // marked WrongTool starts as wrong, and an issued tool that is not wrong starts as
                // absent.
                mIsWrong = detectData.ToolData.GetToolStatusDisplay(ToolStatuses.WrongTool) != null;
                mIsAbsent = detectData.ToolData.IsIssued && !mIsWrong;


                mReportedColorTagData = detectData.ToolData.ToolInfo.ColorTag;
                // Formats the tag as uppercase hex, the form the setter parses, so 31 shows as
                // "1F"; no tag gives an empty string.
                mReportedColorTagString = mReportedColorTagData?.ToString("X") ?? string.Empty;
            }
                
        }

        public List<SignatureData> GetSignatureData()
        {
            int signatureIndex;
            if (IsWrong)
            {
                List<ColorData> wrongColors = new List<ColorData>(10);
                wrongColors.Add(new ColorData(20, 16, 128, 100));
                wrongColors.Add(new ColorData(60, 16, 128, 100));
                wrongColors.Add(new ColorData(100, 16, 128, 55));
                // The first three entries are the fixed wrong-tool pattern; this loop pads the
                // list to ten entries with filler.
                for (int i = 3; i < 10; i++)
                    wrongColors.Add(new ColorData(0, 0, 128, 0));

                // Each region gets its own copy of the fixed list.
                return mDetectData.PocketData.Regions.Select(
                    rd => new SignatureData(10)
                    {
                        CameraRegionID = rd.CameraRegionID, 
                        Partial = false, 
                        Colors = wrongColors.ToList()
                    }).ToList();
            }
            else
            {
                // Absent uses stored index 0 and present uses index 1, so every region needs at
                // least two stored signatures. The stored colour list is handed over as is, not
                // copied.
                if(IsAbsent)
                    signatureIndex = 0;
                else
                    signatureIndex = 1;

                return mDetectData.PocketData.Regions.Select(
                    rd => new SignatureData(10)
                    {
                        CameraRegionID = rd.CameraRegionID, 
                        Partial = false, 
                        Colors = rd.StoredSignatures[signatureIndex].Colors
                    }).ToList();
            }
        }

        public List<SignatureData> GetIdealTrainingSignature(bool isAbsentSig)
        {

            
            List<ColorData> idealColors = new List<ColorData>(10);
            // Only the first entry differs between the absent and present targets. The other nine
            // are filler, and each region gets its own copy.
            if (isAbsentSig)
                idealColors.Add(new ColorData(20, 16, 128, 255));
            else
                idealColors.Add(new ColorData(0, 0, 128, 255));
            
            for (int i = 1; i < 10; i++)
                idealColors.Add(new ColorData(0, 0, 128, 0));     
                      

            return mDetectData.PocketData.Regions.Select(
                rd => new SignatureData(10)
                {
                    CameraRegionID = rd.CameraRegionID, 
                    Partial = false, 
                    Colors = idealColors.ToList()
                }).ToList();
        }

        public TagRegionData GetTagData()
        {
            // An absent tool reports no tag, and so does a pocket with no regions.
            if (IsAbsent)
                return null;

            RegionSignature toolRegion = mDetectData?.PocketData?.Regions?.FirstOrDefault();
            if (toolRegion != null)
            {
                TagRegionData tagData = new TagRegionData
                {
                    CameraRegionId = toolRegion.CameraRegionID,
                    TagCandidates = new List<TagCandidate>()
                };
                // With no reported tag the candidate list stays empty. Otherwise it holds one
                // candidate with a fixed count of 5000.
                if (mReportedColorTagData != null)
                    tagData.TagCandidates.Add(new TagCandidate
                    {
                        Code = mReportedColorTagData.Value,
                        Count = 5000
                    });

                return tagData;
            }

            return null;
        }
    }
}
