/*
 * Rewrites pocket flags in place from each pocket's detection result, deciding what the detect
 * screen shows as issued, returned, wrong or needing confirmation. The passes run in a fixed
 * order. Pallet results first force their child pockets to Absent. Absent and Wrong pockets are
 * then marked issued. Present pockets with a colour tag are matched against their expected tag,
 * and where another pocket of the same master tool expects the detected tag, the two are swapped.
 * Present pockets without a tag are marked returned, and untagged tools still issued may be
 * swapped into pockets that expect a tag.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlDatabase.DisplayClasses;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Intermediate processing for positions after the initial state determined 
    /// and before the results are returned to the application.
    /// </summary>
    public static class ToolDetectorIntermediateProcessor
    {
        /// <summary>
        /// "Level 2" detection determines what should be displayed on the detect screen, but does not
        /// provide any data to the application. 
        /// "Level 1" determines what data pockets were properly reported. In contrast, Level 2 uses the Level 1
        /// states to arrive at a correct result for the end user from the detect screen. Ocassionally, if
        /// color tag mismatches occur, we will automatically swap some tool/toolboxes.
        /// </summary>
        public static void DetermineDetectionLevel2(List<ToolDetectData> pocketDataList)
        {
            //Step 1 for level 2 detection - in drawer, if pallet = absent, marks all tools absent.
            var pallets = pocketDataList.Where(pd => pd.IsPallet).ToList();
            // A pallet read as Absent or Wrong, or one with no data while issued, means its child
            // pockets cannot be trusted as present.
            foreach (var pallet in pallets)
            {
                bool palletIndicatesDetection = pallet.DetectionResult.State == PocketStateDetection.DetectedState.Absent || pallet.DetectionResult.State == PocketStateDetection.DetectedState.Wrong;
                bool palletIndciatesNoDetection = pallet.DetectionResult.State == PocketStateDetection.DetectedState.NoData && pallet.Issued;
                if (palletIndicatesDetection || palletIndciatesNoDetection)
                {
                    // Children are the non-pallet pockets sharing the pallet's PalletParentId.
                    // Because this runs first, the Absent pass below also marks them issued.
                    foreach (var pd in pocketDataList.Where(pd => pd.PalletParentId == pallet.PalletParentId && !pd.IsPallet))
                    {
                        pd.DetectionResult.State = PocketStateDetection.DetectedState.Absent;
                    }
                }
            }
            foreach (var absentStateDetected in pocketDataList.Where(p => p.DetectionResult.State == PocketStateDetection.DetectedState.Absent))
            {
                // Verification on issue is required only when the tool changes from returned to
                // issued and the master tool defines IssueVerify.
                if (!absentStateDetected.Issued && absentStateDetected.ToolData.MasterTool.IssueVerify != null)
                {
                    absentStateDetected.RequiresVerifyToIssue = true;
                }
                
                absentStateDetected.Issued = true;
                absentStateDetected.Wrong = false;
                absentStateDetected.Confirmed = true;
                absentStateDetected.RequiresVerifyToReturn = false;
                absentStateDetected.ManuallyConfirmed = false;
                absentStateDetected.OtherUserToolReConfirm = false;
            }

            // Same as the Absent pass, except that the pocket is flagged Wrong.
            foreach (var wrongStateDetected in pocketDataList.Where(p => p.DetectionResult.State == PocketStateDetection.DetectedState.Wrong))
            {
                if (!wrongStateDetected.Issued && wrongStateDetected.ToolData.MasterTool.IssueVerify != null)
                {
                    wrongStateDetected.RequiresVerifyToIssue = true;
                }
                
                wrongStateDetected.Issued = true;
                wrongStateDetected.Wrong = true;
                wrongStateDetected.Confirmed = true;
                wrongStateDetected.RequiresVerifyToReturn = false;
                wrongStateDetected.ManuallyConfirmed = false;
                wrongStateDetected.OtherUserToolReConfirm = false;
            }

            foreach (var presentStateDetectedWithTag in pocketDataList.Where(p => p.DetectionResult.ColorTag.HasValue && p.DetectionResult.State == PocketStateDetection.DetectedState.Present))
            {
                // The detected tag equals the tag this pocket expects, so the right tool is back
                // and the pocket is marked returned.
                if (presentStateDetectedWithTag.DetectionResult.ColorTag == presentStateDetectedWithTag.ToolData.ToolInfo.ColorTag)
                {
                    presentStateDetectedWithTag.Issued = false;
                    presentStateDetectedWithTag.Wrong = false;
                    presentStateDetectedWithTag.Confirmed = true;

                    if (presentStateDetectedWithTag.ToolData.MasterTool.ReturnVerify != null)
                    {
                        presentStateDetectedWithTag.RequiresVerifyToReturn = true;
                    }
                }
                else
                {
                    // Finds a pocket of the same master tool whose expected tag is the one
                    // detected here. It cannot be this pocket, since this pocket's expected tag
                    // differs.
                    var detectedTool = pocketDataList.FirstOrDefault(p =>
                          p.ToolData.ToolInfo.ColorTag == presentStateDetectedWithTag.DetectionResult.ColorTag
                          && p.ToolData.MasterTool.Id == presentStateDetectedWithTag.ToolData.MasterTool.Id);
                    // A swap happens only if that pocket is not itself reading the same tag, so a
                    // tool is never claimed by two pockets.
                    if (detectedTool != null && detectedTool.DetectionResult.ColorTag != presentStateDetectedWithTag.DetectionResult.ColorTag)
                    {
                        presentStateDetectedWithTag.SwapPockets(detectedTool);
                        presentStateDetectedWithTag.Issued = false;
                        presentStateDetectedWithTag.Wrong = false;
                        presentStateDetectedWithTag.Confirmed = true;

                        if (presentStateDetectedWithTag.ToolData.MasterTool.ReturnVerify != null)
                        {
                            presentStateDetectedWithTag.RequiresVerifyToReturn = true;
                        }
                    }
                    else
                    {
                        // No partner pocket was found, so the tool stays issued and wrong while
                        // still confirmed.
                        presentStateDetectedWithTag.Confirmed = true;
                        presentStateDetectedWithTag.Issued = true;
                        presentStateDetectedWithTag.Wrong = true;
                        //we don't know how to fix this, but there is a detected tool present in this pocket.
                    }
                }
            }
            
            foreach (var presentStateDetectedExplicitlyButHasNoTag in pocketDataList.Where(p => p.DetectionResult.State == PocketStateDetection.DetectedState.Present && !p.DetectionResult.ColorTag.HasValue))
            {
                // The sensor sees something with no tag in a pocket marked issued. It is marked
                // returned but left unconfirmed, with return verification if the master tool
                // defines ReturnVerify.
                if (presentStateDetectedExplicitlyButHasNoTag.Issued)
                {
                    presentStateDetectedExplicitlyButHasNoTag.Confirmed = false;

                    if (presentStateDetectedExplicitlyButHasNoTag.ToolData.MasterTool.ReturnVerify != null)
                    {
                        presentStateDetectedExplicitlyButHasNoTag.RequiresVerifyToReturn = true;
                    }
                }
                presentStateDetectedExplicitlyButHasNoTag.Issued = false;
                presentStateDetectedExplicitlyButHasNoTag.Wrong = false;
            }

            // Revisits the untagged present pockets whose expected tool carries a colour tag. The
            // pass above has already set Issued to false on all of them.
            foreach (var presentStateDetectedNoTag in pocketDataList.Where(p => p.DetectionResult.State == PocketStateDetection.DetectedState.Present && !p.DetectionResult.ColorTag.HasValue && p.ToolData.ToolInfo.ColorTag.HasValue))
            {
                // Looks for an issued pocket of the same master tool that expects no tag. It can
                // never be this pocket, because this pocket expects a tag and was just marked not
                // issued.
                var tool = pocketDataList.FirstOrDefault(p =>
                    p.ToolData.MasterTool.Id == presentStateDetectedNoTag.ToolData.MasterTool.Id
                    && p.Issued && !p.ToolData.ToolInfo.ColorTag.HasValue);

                if (tool != null)
                {
                    presentStateDetectedNoTag.SwapPockets(tool);
                    presentStateDetectedNoTag.Confirmed = false;
                }
                else
                {
                    // No untagged issued partner exists, so the pocket is shown as holding a wrong
                    // tool.
                    presentStateDetectedNoTag.Confirmed = true;
                    presentStateDetectedNoTag.Issued = true;
                    presentStateDetectedNoTag.Wrong = true;
                }
            }

        }
    }
}
