using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Common;
using ToolControlGUI.AdminClient;
using ToolControlSystem;

namespace AdminClient
{
    /// <summary>
    /// The services the admin client knows (its preferences), to choose the one to connect to. A
    /// service can be entered and added, and the chosen one removed; IsChanged tells that the list
    /// should be saved.
    /// </summary>
    public class ServiceSelectorVM : NotifyPropertyChangedBase
    {
        private AdminServiceConnectionInfo mSelectedOption;

        public ServiceSelectorVM(List<AdminServiceConnectionInfo> serviceOptions)
        {
            this.ServiceOptions = new ObservableCollection<AdminServiceConnectionInfo>(serviceOptions);
            this.mSelectedOption = this.ServiceOptions.FirstOrDefault();
            this.AddCommand = new SimpleCommand { ExecuteDelegate = o => this.Add(), CanExecuteDelegate = o => this.NewOption.IsValid() };
            this.RemoveCommand = new SimpleCommand { ExecuteDelegate = o => this.Remove(), CanExecuteDelegate = o => this.SelectedOption != null };
        }

        public ObservableCollection<AdminServiceConnectionInfo> ServiceOptions { get; }

        public AdminServiceConnectionInfo SelectedOption
        {
            get => this.mSelectedOption;
            set
            {
                this.mSelectedOption = value;
                this.OnPropertyChanged(nameof(this.SelectedOption));
            }
        }

        /// <summary>
        /// The service being entered; AddCommand adds it to the list.
        /// </summary>
        public AdminServiceConnectionInfo NewOption { get; private set; } = new AdminServiceConnectionInfo();

        public bool IsChanged { get; private set; }

        public ICommand AddCommand { get; }
        public ICommand RemoveCommand { get; }

        private void Add()
        {
            if (string.IsNullOrWhiteSpace(this.NewOption.CommonName))
            {
                this.NewOption.CommonName = this.NewOption.ComputerName;
            }
            this.ServiceOptions.Add(this.NewOption);
            this.SelectedOption = this.NewOption;
            this.NewOption = new AdminServiceConnectionInfo();
            this.OnPropertyChanged(nameof(this.NewOption));
            this.IsChanged = true;
        }

        private void Remove()
        {
            this.ServiceOptions.Remove(this.SelectedOption);
            this.SelectedOption = this.ServiceOptions.FirstOrDefault();
            this.IsChanged = true;
        }
    }
}
