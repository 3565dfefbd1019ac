/*
 * Edits how long an issued tool may stay out before it counts as past due; the service stores this
 * as whole minutes, where 0 means off. The minutes are held as a TimeSpan and shown through
 * separate Days, Hours and Minutes text properties. Each parseable entry rebuilds the TimeSpan
 * through TimeLength, which validates the total and replaces an invalid total with the minimum.
 * Enabled decides whether GetUpdate sends that total or 0.
 */
using System;
using ToolControlDatabase.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Parameters
{
    public class IssuedToolPastDueTimeVM : AbstractServiceParametersEditorVM
    {
        private bool mEnabled;
        private TimeSpan mTimeLength;

        protected override ToolControlSystem.Enums.Permissions CanEditPermission
        {
            get
            {
                return ToolControlSystem.Enums.Permissions.GUI_EditDeviceInfo;
            }
        }

        protected override bool DiscardUserEditsOnUpdate
        {
            get { return false; }
        }

        public IssuedToolPastDueTimeVM(IDisplayManagerInfo info, Func<bool> isChangedCallback) : base(info, isChangedCallback)
        {
            RefreshDisplay();
        }

        public bool Enabled
        {
            get { return mEnabled; }
            set
            {
                if (value == mEnabled)
                {
                    // No change, just notify
                    OnPropertyChanged("Enabled");
                }
                else
                {
                    mEnabled = value;
                    IsChanged = true;
                    OnPropertyChanged("Enabled");
                }
            }
        }

        /// <summary>
        /// Parseable text rebuilds the TimeSpan while keeping hours and minutes; text that does not
        /// parse leaves mTimeLength unchanged.
        /// </summary>
        public string Days
        {
            get { return mTimeLength.Days.ToString(); }
            set
            {
                int result;
                if(int.TryParse(value, out result))
                {
                    if(result != mTimeLength.Days)
                    {
                        IsChanged = true;
                        // Seconds are always dropped; for example, 1 day 2 h 30 min with Days set
                        // to "3" becomes 3 days 2 h 30 min.
                        TimeLength = new TimeSpan(result, mTimeLength.Hours, mTimeLength.Minutes, 0);
                    }
                }
                else
                {
                    // Update is changed event so that validation errors will be displayed
                    IsChanged = true;
                }
            }
        }
        public string Hours
        {
            get { return mTimeLength.Hours.ToString(); }
            set
            {
                int result;
                if (int.TryParse(value, out result))
                {
                    if (result != mTimeLength.Hours)
                    {
                        IsChanged = true;
                        // Out-of-range parts carry over through TimeSpan arithmetic: from 1 day 2
                        // h 30 min, Hours "30" gives new TimeSpan(1, 30, 30, 0), which is 2 days 6
                        // h 30 min or 3270 minutes.
                        TimeLength = new TimeSpan(mTimeLength.Days, result, mTimeLength.Minutes, 0);
                    }
                }
                else
                {
                    // Update is changed event so that validation errors will be displayed
                    IsChanged = true;
                }
            }
        }
        public string Minutes
        {
            get { return mTimeLength.Minutes.ToString(); }
            set
            {
                int result;
                if (int.TryParse(value, out result))
                {
                    if (result != mTimeLength.Minutes)
                    {
                        IsChanged = true;
                        // Minutes above 59 also carry into hours and days, so the displayed fields
                        // may differ from what was typed.
                        TimeLength = new TimeSpan(mTimeLength.Days, mTimeLength.Hours, result, 0);
                    }
                }
                else
                {
                    // Update is changed event so that validation errors will be displayed
                    IsChanged = true;
                }
            }
        }

        public TimeSpan TimeLength
        {
            get { return mTimeLength; }
            set
            {
                // Only a different value is validated; the check receives TotalMinutes truncated
                // to an int.
                if (value != mTimeLength)
                {
                    ToolControlSystem.ValidationError error;
                    // An invalid total is replaced by the minimum rather than by the previous
                    // value; raising the change for every property makes Days, Hours and Minutes
                    // redisplay the normalized or replaced time.
                    if (WcfServiceParametersValidator.ValidateIssuedToolsPastDueTimeLength((int)value.TotalMinutes, out error))
                    {
                        // Value is fine, set it
                        mTimeLength = value;
                    }
                    else
                    {
                        // Value is not valid, only allow the minimum
                        mTimeLength = new TimeSpan(0, 0, ToolControlDatabase.Validators.WcfServiceParametersValidator.MIN_ISSUED_TOOLS_PAST_DUE_TIME_MINUTES, 0);
                    }
                    // Notify everything has changed
                    OnPropertyChanged("");
                }
            }
        }

        protected override void RefreshDisplay(ToolControlSystem.Wcf.WcfServiceParameters serviceParams)
        {
            // A missing value or 0 means disabled; the time is then shown as 1 minute so the
            // fields do not start at zero.
            int minutes = serviceParams.IssuedToolsPastDueTimeLength ?? 0;
            if (minutes == 0)
            {
                // Not enabled
                mEnabled = false;
                minutes = 1;
            }
            else
            {
                mEnabled = true;
            }
            mTimeLength = TimeSpan.FromMinutes(minutes);
        }

        protected override ToolControlSystem.Wcf.WcfServiceParameters GetUpdate()
        {
            WcfServiceParameters updated = new WcfServiceParameters();
            if (Enabled)
            {
                // TotalMinutes is whole here, because TimeLength is only ever built from whole
                // minutes.
                updated.IssuedToolsPastDueTimeLength = (int)TimeLength.TotalMinutes;
            }
            else
            {
                // Zero means disabled
                updated.IssuedToolsPastDueTimeLength = 0;
            }
            return updated;
        }
    }
}
