/*
 * Image loader for an employee. It requests the employee image type keyed by employee id and image
 * timestamp, and falls back to the Employee_Image application resource. No request is set up for a
 * null employee, or for one with no image timestamp and no override path.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToolControlGUI.Shared.Images;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

// ReSharper disable once CheckNamespace
namespace ToolControlGUI.Employees
{
	public class EmployeeImageGetter : AbstractImageGetter
	{
		protected override ImageSource DefaultImage => Application.Current.FindResource("Employee_Image") as BitmapImage;

		public EmployeeImageGetter(WcfEmployee employee, IFileStreamService streamInterface, string filePathOverride = null)
			: base(streamInterface, filePathOverride)
		{
			if (employee != null && (employee.ImageUpdated.HasValue || filePathOverride != null))
			{
				FileInfo = new WcfFileTransferRequest
				{
					Type = ToolControlSystem.Enums.FileTypes.EmployeeImage,
					TypeIndex = employee.Id,
					TimeStampTicks = employee.ImageUpdated?.Ticks ?? 0
				};
			}
		}
	}
}
