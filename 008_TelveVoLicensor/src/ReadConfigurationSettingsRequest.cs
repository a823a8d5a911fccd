/*
 * Reloads the configuration through RequestHandler when the request runs.
 */
namespace TelveVo.Licensor
{
    internal class ReadConfigurationSettingsRequest : Request
    {
        public ReadConfigurationSettingsRequest()
        {
        }

        protected override void DoRequest()
        {
            RequestHandler.ReadConfiguration();
        }
    }
}
