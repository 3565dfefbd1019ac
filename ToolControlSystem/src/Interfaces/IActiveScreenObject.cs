/*
 * Combines the IScreenObject and I_IdObject contracts and adds a read-only deactivation flag.
 */
namespace ToolControlSystem.Interfaces {
    //  INTERFACE: IActiveScreenObject
    // ###########################################################################################

    public interface IActiveScreenObject: IScreenObject, I_IdObject {
        /// <summary>
        /// Only a getter is required, so implementers decide how the flag changes.
        /// </summary>
        bool Deactivated { get; }
    }
}
