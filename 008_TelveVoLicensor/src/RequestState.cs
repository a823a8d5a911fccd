/*
 * Stages of a request: not queued, queued, processing, completed.
 */
namespace TelveVo.Licensor
{
	internal enum RequestState
	{
		NotQueued = 0,
		Queued,
		Processing,
		Completed
	}
}
