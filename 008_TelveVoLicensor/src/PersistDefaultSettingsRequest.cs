/*
 * Writes the default settings through RequestHandler when the request runs.
 */
namespace TelveVo.Licensor
{
    internal class PersistDefaultSettingsRequest : Request
    {
        public PersistDefaultSettingsRequest()
        {
        }

        protected override void DoRequest()
        {
            RequestHandler.WriteDefaultSettings();
        }
    }
}
