// Stand-in for the AndonLights light tower driver (namespace AndonLights), which no package
// registry serves. A device is not rebuilt: this behaves as the driver does with no light tower
// attached, where a new light sets nothing and writing a state shows nowhere. Only the members the
// tool-control parts call are here.
namespace AndonLights
{
    public enum LightState
    {
        Off,
        On,
        BlinkSlow
    }

    public enum SoundState
    {
        Off
    }

    /// <summary>
    /// What each lamp of the tower and its sounder do.
    /// </summary>
    public class AndonState
    {
        public AndonState(LightState red, LightState yellow, LightState green, LightState blue, LightState white, SoundState sound)
        {
            Blue = blue;
        }

        public LightState Blue { get; set; }
    }

    /// <summary>
    /// The light tower. No tower is attached, so a state written here goes nowhere.
    /// </summary>
    public class AndonLight
    {
        public void Set(AndonState state)
        {
        }
    }
}
