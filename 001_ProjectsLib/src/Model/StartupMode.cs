/*
 * Lists the program's start modes; Default comes first, so it is zero and the enum's default
 * value.
 */
namespace ProjectsLib.Model
{
    public enum StartupMode
    {
        Default,
        Tuner,
        CAM,
    }
}
