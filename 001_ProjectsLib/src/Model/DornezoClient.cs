namespace ProjectsLib.Model
{
    /// <summary>
    /// App imports this class's static members; none of them is called, so it holds none.
    /// </summary>
    public static class DornezoClient
    {
    }
}
