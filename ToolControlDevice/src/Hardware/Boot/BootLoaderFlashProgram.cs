/*
 * Adds flash reprogramming to the base bootloader state machine. ProgramAttemptStart erases the
 * device. The erase response, and each program response after it, sends the next record parsed
 * from the programming file. When the records run out, a zero-filled closing command goes out. Its
 * response returns the state to the initial boot status query, so the base checks version and
 * checksums again and either finishes or starts another attempt. Replies that answer the last sent
 * command are reported to the retry monitor before they are dispatched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Boot
{
    public abstract class BootLoaderFlashProgram : Bootloader
    {
        private const byte BOOT_ERASE_CONFIRM_BYTE = 0xA5;

        private const int STATUS_UPDATE_PERCENT_CHANGE = 10;

        /// <summary>
        /// Length of the all-zero payload that tells the device programming is complete.
        /// </summary>
        private const int SREC_FINISHED_PAYLOAD_LENGTH = 4;

        private readonly string mSRecordFileName;
        private readonly int mEraseTimeoutMillisecs;

        /// <summary>
        /// Open enumerator over the parsed records. It is null until the first line is sent, and
        /// Finished or a new erase response resets it to null, so each attempt reads the file from
        /// its start.
        /// </summary>
        private IEnumerator<byte[]> mProgramIterator = null;

        private int mLinesProgrammed = 0;
        /// <summary>
        /// Counts every text line of the file and is used only as the progress denominator.
        /// </summary>
        private int mProgrammingFileLineCount = 0;
        private int mLastReportedProgrammingPercentage = 0;

        public BootLoaderFlashProgram(string identity, IHardwareInterface hwInterface, UInt16 version, UInt16 checksum,
                string sRecordFileName, int standardTimeoutMillisecs, int eraseTimeoutMillisecs, int commandRetryAttempts) :
            base(identity, hwInterface, version, checksum, standardTimeoutMillisecs, commandRetryAttempts)
        {
            mSRecordFileName = sRecordFileName;
            mEraseTimeoutMillisecs = eraseTimeoutMillisecs;
        }

        protected override string LogCurrentState()
        {
            return $"Current State = {mCurrentState} programming line {mLinesProgrammed} / {mProgrammingFileLineCount} " +
                $"remaining attempts {mRemainingProgramAttempts}";
        }

        protected override void Finished(ConditionCodes results)
        {
            // Disposing the enumerator releases the file it reads before the base resets the state
            // to Idle and reports the result.
            if (mProgramIterator != null)
            {
                mProgramIterator.Dispose();
                mProgramIterator = null;
            }

            base.Finished(results);
        }

        private void UpdateProgrammingStatus()
        {
            // A zero count, seen before the first read or for an empty file, skips reporting.
            if (mProgrammingFileLineCount != 0)
            {
                if (mLinesProgrammed == 0)
                {
                    mLastReportedProgrammingPercentage = 0;
                    SendStatusMessage($"{ToolControlSystem.LocalizedText.GUIStrings.Programming}: {mLastReportedProgrammingPercentage}%");
                }
                else
                {
                    // This runs before the counter increments, so the counter is the number of
                    // lines already sent. With 200 lines, 20 sent gives 10.0, which reaches 0 + 10
                    // and is reported; 39 sent gives 19.5, which stays below 10 + 10.
                    double percentDone = ((double)mLinesProgrammed / (double)mProgrammingFileLineCount) * 100.0;
                    if (percentDone >= mLastReportedProgrammingPercentage + STATUS_UPDATE_PERCENT_CHANGE)
                    {
                        mLastReportedProgrammingPercentage = (int)percentDone;
                        SendStatusMessage($"{ToolControlSystem.LocalizedText.GUIStrings.Programming}: {mLastReportedProgrammingPercentage}%");
                    }
                }
            }
        }

        private void SendNextProgramLine()
        {
            try
            {
                if (mProgramIterator == null)
                {
                    // On the first call of an attempt, count the file's lines for progress, then
                    // open the parser's record sequence.
                    mProgrammingFileLineCount = File.ReadLines(mSRecordFileName).Count();
                    mLinesProgrammed = 0;
                    mProgramIterator = SFileParser.ReadDataFromSFile(mSRecordFileName).GetEnumerator();
                }

                if (mProgramIterator.MoveNext())
                {
                    UpdateProgrammingStatus();
                    SendProgramLineCommand(mProgramIterator.Current);
                    mLinesProgrammed++;
                }
                else
                {
                    Log.Write($"{mIdentifier}: Programming: complete");
                    // The state must change before the closing command is sent, so that its
                    // response is treated as the final one rather than as a request for another
                    // record.
                    mCurrentState = BootLoaderStates.ProgrammingFinalize;
                    SendBootProgramCompleteCommand();
                }
            }
            catch (FileNotFoundException e)
            {
                // Each failure ends the run with its own condition code: ProgramFileMissing for a
                // missing file, ProgramFileFormatError for a FormatException raised while reading
                // or enumerating, and UnhandledException for anything else.
                Log.Write($"{mIdentifier}: {e.Message}");
                Finished(ConditionCodes.ProgramFileMissing);
            }
            catch (FormatException e)
            {
                Log.Write($"{mIdentifier}: {e}");
                Finished(ConditionCodes.ProgramFileFormatError);
            }
            catch (Exception e)
            {
                Log.Write($"{mIdentifier}: {e}");
                Finished(ConditionCodes.UnhandledException);
            }
        }

        #region Implementation of abstract methods

        protected void ProcessBootloaderResponse(HardwareCommands command, byte[] payload)
        {
            try
            {
                switch (command)
                {
                    case HardwareCommands.FlashEraseResponse:
                        if (mCurrentState == BootLoaderStates.Erasing)
                        {
                            Log.Write($"{mIdentifier}: Received flash erase response");
                            mCurrentState = BootLoaderStates.Programming;
                            // Drops any enumerator left from an earlier attempt so programming
                            // restarts at the first record.
                            if (mProgramIterator != null)
                            {
                                mProgramIterator.Dispose();
                                mProgramIterator = null;
                            }
                            SendNextProgramLine();
                        }
                        break;
                    case HardwareCommands.FlashProgramResponse:
                        // Program responses are read by state: in Programming they request the
                        // next record, in ProgrammingFinalize they mark the end, and in any other
                        // state they are ignored.
                        if (mCurrentState == BootLoaderStates.Programming)
                        {
                            SendNextProgramLine();
                        }
                        else if (mCurrentState == BootLoaderStates.ProgrammingFinalize)
                        {
                            Log.Write($"{mIdentifier}: Received final flash programming response");
                            SendStatusMessage($"{ToolControlSystem.LocalizedText.GUIStrings.Programming} 100%");
                            // Going back to the initial query hands control to the base
                            // ProcessBootStatus, which either finishes the boot or, if the status
                            // is still invalid, calls ProgramAttemptStart again.
                            mCurrentState = BootLoaderStates.InitialBootStatusQuery;
                            SendBootStatusCommand();
                        }
                        break;
                    case HardwareCommands.ReportBootStatus:
                        // Passed to the base in every state; the base acts only in the two status
                        // query states.
                        ProcessBootStatus(new BootStatusResponse(payload));
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception while handling a reply, including building the BootStatusResponse
                // from the payload, ends the run as BadResponse.
                Log.Write($"{mIdentifier}: {e}");
                Finished(ConditionCodes.BadResponse);
            }
        }

        protected override void ProgramAttemptStart()
        {
            // The post-decrement tests the count before lowering it. With the starting value of 2,
            // the first and second calls proceed (leaving 1, then 0), and the third fails with
            // ProgrammingAttemptsExceeded.
            if (mRemainingProgramAttempts-- > 0)
            {
                // The file is checked before any erase command is sent.
                if (File.Exists(mSRecordFileName))
                {
                    mCurrentState = BootLoaderStates.Erasing;
                    SendStatusMessage(ToolControlSystem.LocalizedText.GUIStrings.Erasing);
                    SendBootEraseCommand();
                }
                else
                {
                    Log.Write(Log.Type.Error, $"{mIdentifier}: Missing programming file {mSRecordFileName}");
                    Finished(ConditionCodes.ProgramFileMissing);
                }
            }
            else
            {
                Log.Write(Log.Type.Error, "Exhausted programming attempts, failing");
                Finished(ConditionCodes.ProgrammingAttemptsExceeded);
            }
        }

        protected override void OnHardwareResponse(HardwareCommands command, byte[] payload)
        {
            // The retry monitor is told of success only when the reply matches the last command
            // sent; every reply is still handed on for processing.
            switch (mPreviousCommand)
            {
                // Update our retryMonitor on successful communication
                case HardwareCommands.GetBootStatus:
                    if(command == HardwareCommands.ReportBootStatus)
                    {
                        mRetryMonitor.CommandWasSuccessful();
                    }
                    break;
                case HardwareCommands.FlashProgram:
                    if (command == HardwareCommands.FlashProgramResponse)
                    {
                        mRetryMonitor.CommandWasSuccessful();
                    }
                    break;
                case HardwareCommands.FlashErase:
                    if (command == HardwareCommands.FlashEraseResponse)
                    {
                        mRetryMonitor.CommandWasSuccessful();
                    }
                    break;
            }

            ProcessBootloaderResponse(command, payload);
        }

        #endregion

        private void SendBootEraseCommand()
        {
            SendCommandToDevice(HardwareCommands.FlashErase, new byte[] { BOOT_ERASE_CONFIRM_BYTE }, mEraseTimeoutMillisecs);
        }

        private void SendBootProgramCompleteCommand()
        {
            // A new byte array is zero-filled, so this sends four zero bytes as the closing
            // record.
            SendCommandToDevice(HardwareCommands.FlashProgram,
                new byte[SREC_FINISHED_PAYLOAD_LENGTH], mStandardTimeoutMillisecs);
        }

        private void SendProgramLineCommand(byte[] programLine)
        {
            SendCommandToDevice(HardwareCommands.FlashProgram, programLine, mStandardTimeoutMillisecs);
        }
    }
}
