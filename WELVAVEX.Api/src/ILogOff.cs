
/*
 * Contract with one parameterless LogOff method for closing an application.
 */
namespace WELVAVEX.Api
{
    /// <summary>
    /// Universal interface to close the Cassy Explorer / Labs etc.
    /// </summary>
    public interface ILogOff
    {
        void LogOff();
    }
}
