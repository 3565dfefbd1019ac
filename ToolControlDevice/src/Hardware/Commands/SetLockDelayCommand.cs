/*
 * Validates the lock and unlock delays and packs them into a four-byte SetLockSwitchCount payload.
 */
using Common;
using System;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    public class SetLockDelayCommand : AbstractCommandProvider
    {
        /// <summary>
        /// Integer division makes the maximum 65535 / 2 = 32767, so both delays must lie in the
        /// range 100 to 32767.
        /// </summary>
        public const int MAX_LOCK_UNLOCK_DELAY_VALUE = ushort.MaxValue / 2;
        public const int MIN_LOCK_UNLOCK_DELAY_VALUE = 100;

        public SetLockDelayCommand(int unlockDelay, int lockDelay, Action<CommandResults> callback) :
            base(HardwareCommands.SetLockSwitchCount, callback, true)
        {
            if (unlockDelay < MIN_LOCK_UNLOCK_DELAY_VALUE || unlockDelay > MAX_LOCK_UNLOCK_DELAY_VALUE)
            {
                throw new ArgumentOutOfRangeException(nameof(unlockDelay));
            }

            if (lockDelay < MIN_LOCK_UNLOCK_DELAY_VALUE || lockDelay > MAX_LOCK_UNLOCK_DELAY_VALUE)
            {
                throw new ArgumentOutOfRangeException(nameof(lockDelay));
            }

            // The lock delay is packed first, even though the constructor takes the unlock delay
            // first. Each delay contributes its GetByte(0) and GetByte(1) bytes.
            mPayload = new byte[]
            {
                lockDelay.GetByte(0), lockDelay.GetByte(1),
                unlockDelay.GetByte(0), unlockDelay.GetByte(1)
            };
        }
    }
}
