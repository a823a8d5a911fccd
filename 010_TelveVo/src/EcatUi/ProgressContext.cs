namespace TelveVo.EcatUi
{
    /// <summary>
    /// One piece of long work that reports its progress to the control's ProgressBarProvider
    /// (the EcatUserControl, which hands it on to the host's listener). Nothing is reported while
    /// no provider is set.
    /// </summary>
    class ProgressContext
    {
        public static ProgressBarProvider Provider;

        public ProgressContext()
        {
        }

        public void Set(double progress, string message)
        {
            ProgressBarProvider provider = Provider;
            if (provider != null)
            {
                provider.Set(progress, message);
            }
        }

        /// <summary>
        /// The work is done: the bar goes back to empty with no message.
        /// </summary>
        public void Finish()
        {
            Set(0.0, "");
        }
    }
}
