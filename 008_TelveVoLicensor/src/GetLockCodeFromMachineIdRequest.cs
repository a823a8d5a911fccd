/*
 * Asks the licensing runtime, through the internal store, for the lock code that belongs to a
 * machine ID. The caller runs the request and then reads the code with GetLockCode.
 */
namespace TelveVo.Licensor
{
    internal partial class GetLockCodeFromMachineIdRequest : Request
    {
        private string lockCode;
        private string machineId;

        public GetLockCodeFromMachineIdRequest(string machineId)
        {
            bool fullyConstructed = false;
            try
            {
                this.machineId = machineId;
                fullyConstructed = true;
            }
             finally
            {
                if (!fullyConstructed)
                {
                    Dispose(true);
                }
            }
        }

        public string GetLockCode()
        {
            // Null until DoRequest has run.
            string result = this.lockCode;
            return result;
        }

        protected override void DoRequest()
        {
            RequestHandler.TryUseInternalLicenseStore();
            ProcessError(Module1.VLSgetLockCode(machineId, out lockCode));
        }
    }
}
