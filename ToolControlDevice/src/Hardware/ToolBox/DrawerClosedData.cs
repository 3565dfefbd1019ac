/*
 * An empty data class that has only a parameterless constructor.
 */
namespace ToolControlDevice.Hardware.Toolbox
{
    public class DrawerClosedData
    {
        #region Constructors

        public DrawerClosedData()
        {
        }

        #endregion
    }
}
