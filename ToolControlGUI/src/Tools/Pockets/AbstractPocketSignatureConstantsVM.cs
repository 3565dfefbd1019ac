/*
 * Holds the absent and present signature constants for a pocket editor and an override flag, and
 * raises a change notification for each so bound views refresh. Subclasses call LoadSignatures
 * with a serialized string, or null, to fill both constant sets and set the override flag in one
 * step. When the view toggles the override flag, a hook runs that subclasses override to react to
 * user edits. Key and focus events from the view reach subclasses through the two abstract
 * methods.
 */
using System.Data.Common;
using System.Windows.Input;
using Common;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Pockets
{
    public abstract class AbstractPocketSignatureConstantsVM : NotifyPropertyChangedBase
    {
        public abstract void KeyPressedInConstant(Key pressedKey);
        public abstract void ConstantLostFocus();

        protected SignatureConstants mSignatureMatchConstants_Absent;
        public SignatureConstants SignatureMatchConstants_Absent
        {
            get => mSignatureMatchConstants_Absent;
            protected set
            {
                mSignatureMatchConstants_Absent = value; 
                OnPropertyChanged(nameof(SignatureMatchConstants_Absent));
            }
        }

        protected SignatureConstants mSignatureMatchConstants_Present;
        public SignatureConstants SignatureMatchConstants_Present
        {
            get => mSignatureMatchConstants_Present;
            protected set
            {
                mSignatureMatchConstants_Present = value; 
                OnPropertyChanged(nameof(SignatureMatchConstants_Present));
            }
        }
        
        protected void LoadSignatures(string signatureConstantsSerialized = null)
        {
            // Any non-null string marks the override active, even a blank one that deserializes to
            // null and so shows defaults. The flag goes through UpdateIsOverrideActive so that a
            // load does not run the hook in the public setter.
            UpdateIsOverrideActive(signatureConstantsSerialized != null);
            PocketSignatureConstants constants = 
                SignatureConstantsSerializer.DeserializeFromString(signatureConstantsSerialized) 
                ?? PocketSignatureConstants.Default();
            
            SignatureMatchConstants_Absent = constants.Absent;
            SignatureMatchConstants_Present = constants.Present;
        }
        
        private bool mIsOverrideActive;
        public bool IsOverrideActive
        {
            get => mIsOverrideActive;
            set
            {
                // Skipping equal values keeps a binding that writes back the same value from
                // running the hook.
                if (mIsOverrideActive != value)
                {
                    UpdateIsOverrideActive(value);
                    IsOverrideSetter_AdditionalAction();
                }
            }
        }

        protected virtual void IsOverrideSetter_AdditionalAction()
        {
            // Do Nothing by default.
        }
        
        private void UpdateIsOverrideActive(bool value)
        {
            mIsOverrideActive = value;
            OnPropertyChanged(nameof(IsOverrideActive));
        }
    }
    
    
}
