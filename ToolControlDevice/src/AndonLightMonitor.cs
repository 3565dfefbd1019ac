/*
 * Drives the Andon light from a set of Condition flags kept in mCurrentCondition. Flags come from
 * the database in LoadToolConditions, on Init and on every ToolUpdateEvent, and from login and
 * logout events; Set and Clear add or remove flags and call Update unless told not to. Update
 * picks the highest-priority flag with GetHighestPriority, maps it to a fixed AndonState, lets the
 * custom behavior override the Blue light unless the device is unlicensed, and sends the state to
 * the light. The constructor subscribes to three events and Dispose unsubscribes from them.
 */
using System;
using System.Data.Common;
using AndonLights;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using static ToolControlDevice.Events;
using ToolControlDevice.Login;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice {
    public class AndonLightMonitor {
        private readonly object mLockObject = new object();
        private readonly AndonLight mAndonLight;
        /// <summary>
        /// Bit flags: several can be set at once, and only the highest-priority one decides the
        /// light pattern.
        /// </summary>
        private Condition mCurrentCondition;
        private StatusTypeAndonCustomBehaviors mAndonBehavior;
        private readonly IDisplayManagerInfo mInfo;
        private readonly int mDeviceLocationId;

        public AndonLightMonitor(IDisplayManagerInfo info, int deviceLocationId, bool isLicensed = false) {
            mInfo = info;
            mDeviceLocationId = deviceLocationId;

            // LoadToolConditions and the login handlers never touch Unlicensed, so once set here
            // it stays set through reloads.
            if (!isLicensed) {
                mCurrentCondition = Condition.Unlicensed;
            }
            
            // The light is not set until the first Update, which comes from Init or from an event.
            mAndonLight = new AndonLight();

            mInfo.EventManager.GetEvent<LogOutCompleteEvent>().Subscribe(OnUserLogOutEvent);
            mInfo.EventManager.GetEvent<LogInCompleteEvent>().Subscribe(OnUserLogInEvent);
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdateEvent);
        }

        /// <summary>
        /// Must be called after construction for the database state to show; the constructor itself
        /// only subscribes.
        /// </summary>
        public void Init() {
            LoadToolConditions();
        }

        public void Dispose() {
            // DeviceAlert is shown before unsubscribing, and after that no event changes the
            // light.
            Set(Condition.DeviceAlert);
            mInfo.EventManager.GetEvent<LogOutCompleteEvent>().Unsubscribe(OnUserLogOutEvent);
            mInfo.EventManager.GetEvent<LogInCompleteEvent>().Unsubscribe(OnUserLogInEvent);
            mInfo.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdateEvent);
        }

        /// <summary>
        /// Each flag is changed with update set to false, so the light is set once, from the
        /// combined result, by the Update call at the end.
        /// </summary>
        private void LoadToolConditions() {
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString)) {
                dbConnection.Open();
                

                ToolStatusDb.DeviceStatusFlags deviceStatusFlags = new ToolStatusDb(dbConnection).GetAlertFlagsForDevice(mDeviceLocationId);

                if ((deviceStatusFlags & ToolStatusDb.DeviceStatusFlags.ToolAlert) != 0) {
                    Set(Condition.ToolAlert, false);
                }
                else {
                    Clear(Condition.ToolAlert, false);
                }

                if ((deviceStatusFlags & ToolStatusDb.DeviceStatusFlags.DeviceAlert) != 0) {
                    Set(Condition.DeviceAlert, false);
                }
                else {
                    Clear(Condition.DeviceAlert, false);
                }

                // When both custom bits are present, FullyCustomBehavior wins; the chosen behavior
                // only affects the Blue light in Update.
                if ((deviceStatusFlags & ToolStatusDb.DeviceStatusFlags.FullyCustomBehavior) != 0) {
                    mAndonBehavior = StatusTypeAndonCustomBehaviors.Blink;
                }
                else if ((deviceStatusFlags & ToolStatusDb.DeviceStatusFlags.AndonCustomBehavior) != 0) {
                    mAndonBehavior = StatusTypeAndonCustomBehaviors.Solid;
                }
                else {
                    mAndonBehavior = StatusTypeAndonCustomBehaviors.None;
                }               
                
                var issuedToolCount = new IssuedToolDb(dbConnection).GetCountOfIssuedFromDevice(mDeviceLocationId);
                // Any nonzero issued count sets ToolIssued.
                if (issuedToolCount == 0) {
                    Clear(Condition.ToolIssued, false);
                }
                else {
                    Set(Condition.ToolIssued, false);
                }
            }
            
            Update();
        }
        
        private void OnUserLogInEvent(LogInCompleteData data) {
            // Only a successful login sets the flag, while logout clears it regardless of the
            // payload.
            if (data.Result == ConditionCodes.Success) {
                Set(Condition.UserLoggedIn);
            }
        }

        private void OnUserLogOutEvent(object item) {
            Clear(Condition.UserLoggedIn);
        }

        private void OnToolUpdateEvent(object item) {
            LoadToolConditions();
        }

        /// <summary>
        /// ORs the flags in, so setting a flag that is already set changes nothing.
        /// </summary>
        public void Set(Condition flags, bool update = true) {
            mCurrentCondition |= flags;

            if (update) {
                Update();
            }
        }

        /// <summary>
        /// ANDs with the complement, so only the given bits are removed; for example,
        /// Clear(Condition.ToolAlert) leaves UserLoggedIn as it was.
        /// </summary>
        public void Clear(Condition flags, bool update = true) {
            mCurrentCondition &= ~flags;

            if (update) {
                Update();
            }
        }

        /// <summary>
        /// The lock covers both choosing the state and sending it to the light, so two updates
        /// cannot interleave their light commands.
        /// </summary>
        private void Update() {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.ActionQueuConstructor, mInfo, () => {
                lock (mLockObject) {
                    Condition priorityCondition = mCurrentCondition.GetHighestPriority();
                    
                    AndonState state;
                    switch (priorityCondition) {
                        case Condition.UserLoggedIn: {
                            state = new AndonState(LightState.Off, LightState.BlinkSlow, LightState.Off, LightState.Off, LightState.Off, SoundState.Off);
                            break;
                        }

                        case Condition.DeviceAlert: {
                            state = new AndonState(LightState.BlinkSlow, LightState.BlinkSlow, LightState.Off, LightState.Off, LightState.Off, SoundState.Off);
                            break;
                        }

                        case Condition.ToolAlert: {
                            state = new AndonState(LightState.BlinkSlow, LightState.Off, LightState.Off, LightState.Off, LightState.Off, SoundState.Off);
                            break;
                        }
                        
                        case Condition.ToolIssued: {
                            state = new AndonState(LightState.Off, LightState.On, LightState.Off, LightState.Off, LightState.Off, SoundState.Off);
                            break;
                        }

                        case Condition.AllGood: {
                            state = new AndonState(LightState.Off, LightState.Off, LightState.On, LightState.Off, LightState.Off, SoundState.Off);
                            break;
                        }

                        case Condition.Unlicensed: {
                            state = new AndonState(LightState.BlinkSlow, LightState.BlinkSlow, LightState.BlinkSlow, LightState.BlinkSlow, LightState.BlinkSlow, SoundState.Off);
                            break;
                        }

                        // If the highest set bit is not one of the listed conditions, this throws
                        // inside the delegate passed to ExceptionDisplayHandler.
                        default: {
                            throw new NotImplementedException(priorityCondition.ToString());
                        }
                    }
                    
                    // Skipping the override while unlicensed keeps all five lights blinking; in
                    // every other state Blue follows mAndonBehavior, and None forces it off.
                    if (!mCurrentCondition.IsSet(Condition.Unlicensed)) {
                        switch (mAndonBehavior) {
                            case StatusTypeAndonCustomBehaviors.Blink: {
                                state.Blue = LightState.BlinkSlow;
                                break;
                            }
                            
                            case StatusTypeAndonCustomBehaviors.Solid: {
                                state.Blue = LightState.On;
                                break;
                            }
                            
                            case StatusTypeAndonCustomBehaviors.None: {
                                state.Blue = LightState.Off;
                                break;
                            }
                            
                            default: {
                                throw new NotImplementedException(mAndonBehavior.ToString());
                            }
                            
                        }
                    }
                    
                    mAndonLight.Set(state);
                }
            }, null);
        }
    }

    public static class ConditionExtensions {
        /// <summary>
        /// True only when every bit of flags is set; asking for two bits when only one is present
        /// returns false.
        /// </summary>
        public static bool IsSet(this Condition condition, Condition flags) {
            return (condition & flags) == flags;
        }

        /// <summary>
        /// Returns the highest set bit by clearing bits from the lowest upward until nothing is
        /// left; for value 6 (binary 110), clearing bit 1 leaves 6, clearing bit 2 leaves 4, and
        /// clearing bit 4 leaves 0, so 4 is returned.
        /// </summary>
        public static Condition GetHighestPriority(this Condition condition) {
            if (condition == Condition.AllGood) {
                return Condition.AllGood;
            }

            uint value = (uint)condition;
            uint flag = 1;
            
            for (int i = 0; i < 32; i++) {
                value &= ~flag;
                if (value == 0) {
                    return (Condition)flag;
                }
                flag <<= 1;
            }

            return (Condition)int.MaxValue;
        }
    }
}
