using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Common;

namespace ToolControlGUI.ToolCrib.Signatures
{
    /// <summary>
    /// Interaction logic for SignaturePadOverlayView_Topaz.xaml
    /// </summary>
    public partial class SignaturePadOverlayView_Topaz : UserControl
    {
        /// <summary>
        /// Cached on first read because DataContext is cast only once; if DataContext changes
        /// later, this view keeps using the first VM.
        /// </summary>
        private SignaturePadVM mSignaturePadVM;
        private SignaturePadVM SignaturePadVM
        {
            get
            {
                if (mSignaturePadVM == null)
                {
                    mSignaturePadVM = (SignaturePadVM)DataContext;
                }
                return mSignaturePadVM;
            }
        }

        public SignaturePadOverlayView_Topaz()
        {
            InitializeComponent();
        }

        private void Clear_Button_Click(object sender, RoutedEventArgs e)
        {
            sigPlusNET1.ClearTablet();
        }

        private void Accept_Button_Click(object sender, RoutedEventArgs e)
        {
            //Check if the person signed on the pad - if so, send the signature string back to the VM, if not, do not accept it as blank
            if (sigPlusNET1.NumberOfTabletPoints() > 0)
            {
                string sig_string = sigPlusNET1.GetSigString(); //Get the string containing vector data that can be used to rebind a sig
                // The VM finishes the overlay and invokes its callback off the UI thread, so the
                // click handler returns at once. The signature string is read first because the
                // pad control must be touched on the UI thread.
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => SignaturePadVM.SignatureAccepted(sig_string));
            }
            else
            {
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => SignaturePadVM.SignatureIsBlank());
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The pad control is disposed on every unload, so this view cannot be reused after it
            // leaves the visual tree.
            sigPlusNET1.Dispose();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // CaptureMode is fixed by which VM constructor was used, so the pad state is set once
            // here and never changes while loaded.
            if (SignaturePadVM.CaptureMode)
            {
                sigPlusNET1.SetTabletState(1); //Tablet is enabled so the user can sign
            }
            else //Method mode - this means we are pulling an existing signature and displaying it instead of letting people sign
            {
                // A failed or empty database lookup leaves ImportedSignature null; the pad then
                // shows blank but is still disabled.
                if (SignaturePadVM.ImportedSignature != null)
                {
                    sigPlusNET1.SetSigString(SignaturePadVM.ImportedSignature);
                }
                sigPlusNET1.SetTabletState(0); //Tablet is disabled, and the signature cannot be edited. 
                Button_Grid.Visibility = Visibility.Hidden; //Remove the buttons since they are unnecessary
            }
        }
    }
}
