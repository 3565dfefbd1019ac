/*
 * Supplies the ID-card view of one employee. The displayed name and customer id come from the
 * current WcfEmployee, and the large image is fetched for that employee through the stream
 * interface. The small image is an optional override or a shared application resource. The
 * employee is set in one of three ways: directly, loaded from the database by id, or as a blank
 * new record.
 */
using System.Data.Common;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToolControlDatabase;
using ToolControlDatabase.Getters;
using ToolControlDatabase.Update;
using ToolControlGUI.Shared;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Employees
{
    public class EmployeeIdCardVM : AbstractIdCard
    {
        private WcfEmployee mEmployee;
        /// <summary>
        /// Optional small image given at construction; while null, GetMiniImage falls back to the
        /// Employee_Image application resource.
        /// </summary>
        private BitmapImage mMiniImageOverride;

        public WcfEmployee Employee
        {
            get { return mEmployee; }
            set
            {
                mEmployee = value;
                OnPropertyChanged(nameof(Employee));
            }
        }

        public EmployeeIdCardVM(IDisplayManagerInfo info, BitmapImage miniImageOverride=null) : base(info)
        {
            if (miniImageOverride != null)
            {
                mMiniImageOverride = miniImageOverride;
            }
        }

        /// <summary>
        /// Both names are null while no employee is set.
        /// </summary>
        public override string DisplayName { get => Employee?.DisplayName; }
        public override string SubName { get => Employee?.CustomerId; }

        protected override ImageSource GetImage()
        {
            return new EmployeeImageGetter(Employee, mInfo.StreamInterface).ImageSource;
        }

        protected override ImageSource GetMiniImage()
        {
            return (ImageSource)(mMiniImageOverride ?? Application.Current.FindResource("Employee_Image"));
        }

        /// <summary>
        /// Sets an already loaded employee and then calls the base Refresh, which the id-based
        /// overload below does not do itself.
        /// </summary>
        public void ChangeSelection(WcfEmployee employee)
        {
            Employee = employee;
            Refresh();
        }

        protected override void ChangeSelection(int id)
        {
            // A fresh connection is opened and disposed for each lookup; nothing is kept between
            // selections.
            using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                var empDb = new EmployeeDb(dbConnection, false);
                Employee = empDb.GetById(id);
            }
        }

        protected override void CreateNew(int homeLocationId)
        {
            WcfEmployee newEmployee = new WcfEmployee();
            Employee = newEmployee;
        }
    }
}
