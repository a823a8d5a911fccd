/*
 * Shuts down the licensing handler through RequestHandler.Terminate when the request runs.
 */
namespace TelveVo.Licensor
{
    internal class TerminateRequest : Request
    {
        public TerminateRequest()
        {
        }

        protected override void DoRequest()
        {
            RequestHandler.Terminate();
        }
    }
}
