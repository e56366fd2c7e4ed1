namespace LegacySystem
{
    //
    // Summary:
    //     Represents the method that executes on a System.Threading.Thread.
    public delegate void ThreadStart();
}
