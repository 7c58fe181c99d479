/*
 * Single-method contract that switches an RMS display on or off.
 */
namespace WELVAVEX.Api
{
    public interface IDisplayRms
    {
        void DisplayRms(bool onOff);
    }
}
