/*
 * States reported through IOscilloscope.OscilloscopeStatus, from Run to Complete.
 */
namespace WELVAVEX.Api
{
	public enum OscilloscopeStates
	{
		Run,
		TriggerWaiting,
		Stopped,
		ThreadStopped,
		Complete
	}
}
