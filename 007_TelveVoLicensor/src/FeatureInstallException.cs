using System;

namespace TelveVo.Licensor
{
    /// <summary>
    /// Exception thrown with code != ERR_KEY_INFO_SUCCESS
    /// </summary>
    public class FeatureInstallException : Exception
    {
        /// <summary>
        /// There was a problem installing a feature.
        /// </summary>
        /// <param name="featureName"></param>
        /// <param name="featureVersion"></param>
        /// <param name="code"></param>
        internal FeatureInstallException(String featureName, String featureVersion, LsStatusCode code)
            : base(String.Format("Problem installing feature {0} {1}: {2}", featureName, featureVersion, code.ToString()))
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        public FeatureInstallException()
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        public FeatureInstallException(String message)
            : base(message)
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public FeatureInstallException(String message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
