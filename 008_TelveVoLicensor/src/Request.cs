/*
 * Base class for every operation run through the licensing handler. SetState moves a request from
 * NotQueued through Queued or Processing to Completed. It creates or resets a manual-reset event
 * when the request enters the queued states and sets the event when it leaves them. Execute runs
 * the subclass's DoRequest and stores any exception instead of throwing it, and WaitForCompletion
 * blocks until Completed. ProcessError turns native status codes into the library's exception
 * types.
 */
using System;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;

namespace TelveVo.Licensor
{
    internal abstract class Request : IDisposable
    {
        private RequestState requestState;
        private Exception licenseException;
        private EventWaitHandle completedEvent;

        public Request()
        {
            requestState = RequestState.NotQueued;
            completedEvent = null;
        }

        // The copy constructor is private to prevent any use of it since the
        // requests should never be copied.
        private Request(Request s)
        {
        }

        /// <summary>
        /// Returns only for 0; every other code throws. Known codes are grouped by exception type.
        /// Inside a group some codes get their own message, while the rest share a generic message
        /// formatted with the code.
        /// </summary>
        public static void ProcessError(uint code)
        {
            String message = null;

            switch (code)
            {
                case 0:
                    break;

                case 0xC800000D:
                case 37:
                   message = I18n.GetString(TextID.ErrorsLicenseExpired);
                   switch (code)
                   {
                       case 37:
                          message = I18n.GetString(TextID.Err37InvalidExpirationDate);
                          break;
                       case 0xC800000D:
                          message = I18n.GetString(TextID.Err13TrialPeriodExpired);
                          break;
                   }
                   // Both codes in this group replace the generic message, so
                   // LicenseExpiredException always carries a code-specific text.
                   throw new LicenseExpiredException(message);

                case 0xC8000002:
                case 0xC8000004:
                case 0xC8000005:
                case 0xC8000006:
                case 1:
                case 6:
                case 15:
                case 18:
                case 26:
                case 36:
                case 23:
                case 62:
                case 63:
                case 0xC800000C:
                case 16:
                case 19:
                case 20:
                case 24:
                case 27:
                case 28:
                case 4096:
                   // Codes without their own message, such as 6, produce ErrorsInvalidLicense with
                   // the code filled in through string.Format.
                   switch (code)
                   {
                      case 36:
                         message = I18n.GetString(TextID.Err36InvalidBufferSize);
                         break;

                      case 1:
                         message = I18n.GetString(TextID.Err1InvalidLicense);
                         break;

                      case 18:
                         message = I18n.GetString(TextID.Err18InvalidLicense);
                         break;

                      case 4096:
                         message = I18n.GetString(TextID.Err4096InvalidLicense);
                         break;

                      case 0xC8000006:
                         message = I18n.GetString(TextID.Err3355447302LSWrongFlagFile);
                         break;

                      default:
                         message = string.Format(I18n.GetString(TextID.ErrorsInvalidLicense), code);
                         break;
                   }
                   throw new InvalidLicenseException(message);

                case 82:
                case 5:
                case 14:
                case 3:
                case 25:
                case 0xC8000008:
                case 17:
                case 75:
                   switch (code)
                   {
                       case 3:
                          message = I18n.GetString(TextID.Err3PermInvalid);
                          break;
                       case 5:
                          message = I18n.GetString(TextID.Err5PermFilled);
                          break;
                       case 0xC8000008:
                          message = I18n.GetString(TextID.Err3355447304LSQuotaExceeded);
                          break;
                       default:
                          message = string.Format(I18n.GetString(TextID.ErrorsLicenseServer), code);
                          break;
                   }
                   // GetFeatureInfoRequest and RequestLicenseRequest catch this type to mark the
                   // license server as unreachable, so the codes in this group decide that status.
                   throw new LicenseServerException(message);

                case 197:
                case 84:
                   switch (code)
                   {
                       case 197:
                          message = I18n.GetString(TextID.Err197LSBadPassThroughData);
                          break;
                       default:
                          message = I18n.GetString(TextID.ErrorsCodeError);
                          break;
                   }
                   throw new CodeErrorException(message);

                case 203:
                case 110:
                case 117:
                   throw new LicenseInUseException(I18n.GetString(TextID.Err110LicenseInUse));

                case 125:
                case 126:
                case 127:
                   throw new NotSupportedByLicenseException(I18n.GetString(TextID.Err124NotSupported));

                case 77:
                   throw new CommuterLicensesNotAvailableException(I18n.GetString(TextID.Err125CommuterTicketInUse));

                default:
                   // Unlisted codes whose second byte is 0x11 count as code errors. For example,
                   // 0x1105 & 0xFF00 is 0x1100, while 0x2105 falls through to
                   // LicenseSystemException with the code in its message.
                   if ((code & 0xFF00) == 0x1100)
                   {
                       throw new CodeErrorException(I18n.GetString(TextID.ErrorsCodeError));
                   }
                   throw new LicenseSystemException(string.Format(I18n.GetString(TextID.ErrorsUnknown), code));
            }
        }

        /// <summary>
        /// Disposes the completion event if one was created. Dispose() and the subclass
        /// constructors' failure paths call this with true.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // handle disposing of managed resources
                if (completedEvent != null)
                {
                    IDisposable temp = completedEvent as IDisposable;
                    if (temp != null)
                    {
                        temp.Dispose();
                    }
                }
            }
        }

        public RequestState GetState()
        {
            Monitor.Enter(@lock);
            RequestState result;
            try
            {
                result = this.requestState;
            }
             finally
            {
                Monitor.Exit(@lock);
            }
            return result;
        }

        public Exception GetException()
        {
            // Null unless DoRequest threw; read it after WaitForCompletion returns.
            Exception result = this.licenseException;
             return result;
        }


        /// <summary>
        /// Exceptions from DoRequest are not rethrown. SetError records the exception and marks the
        /// request Completed, and the finally still calls SetState(Completed), which finds the
        /// state already Completed and changes nothing.
        /// </summary>
        public void Execute()
        {
            Exception exception = null;
            try
            {
                DoRequest();
            }
             catch (Exception e)
            {
                exception = e;
                SetError(exception);
                return;
            }
               finally
            {
                // When the request was Queued or Processing, this sets completedEvent and wakes
                // waiters.
                SetState(RequestState.Completed);
            }
        }

        /// <summary>
        /// Valid only after the request has been queued at least once and before Close; otherwise
        /// there is no event and InvalidOperationException is thrown.
        /// </summary>
        public void WaitForCompletion()
        {
            WaitHandle waitHandle = null;
            Monitor.Enter(@lock);
            try
            {
                if (completedEvent == null)
                {
                    throw new InvalidOperationException();
                }
                waitHandle = completedEvent;
            }
             finally
            {
                Monitor.Exit(@lock);
            }
            while (true)
            {
                // The wait happens outside @lock so that SetState and SetError can take the lock
                // and set the event. The state is checked after each wake-up, and the loop ends
                // only on Completed.
                waitHandle.WaitOne();
                Monitor.Enter(@lock);
                try
                {
                    if (requestState == RequestState.Completed)
                        break;
                }
                 finally
                {
                    Monitor.Exit(@lock);
                }
            }

        }


        /// <summary>
        /// Closes and drops the event. A second Close, or WaitForCompletion afterwards, throws
        /// InvalidOperationException until SetState creates a new event.
        /// </summary>
        public void Close()
        {
            Monitor.Enter(@lock);
            try
            {
                if (completedEvent == null)
                {
                    throw new InvalidOperationException();
                }
                completedEvent.Close();
                completedEvent = null;
            }
             finally
            {
                Monitor.Exit(@lock);
            }
        }


        internal void SetState(RequestState state)
        {
            Monitor.Enter(@lock);
            try
            {
                // oldQueued and newQueued record whether the request was, and will be, in Queued
                // or Processing; the event changes only when the two differ. Example: NotQueued to
                // Queued creates the event unset, Queued to Processing leaves it alone, Processing
                // to Completed sets it, and Completed back to Queued resets it for reuse.
                bool oldQueued;
                switch (requestState)
                {
                    case RequestState.Queued:
                    case RequestState.Processing:
                    {
                        oldQueued = true;
                        break;
                    }

                    default:
                    {
                        oldQueued = false;
                        break;
                    }

                }
                switch (state)
                {
                    case RequestState.Queued:
                    case RequestState.Processing:
                    {
                        bool newQueued = true;
                        requestState = state;
                        if (oldQueued != newQueued)
                        {
                            if (oldQueued)
                            {
                                completedEvent.Set();
                            }
                            else if (completedEvent == null)
                            {
                                completedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
                            }
                            else
                            {
                                completedEvent.Reset();
                            }
                        }
                        break;
                    }

                    default:
                    {
                        bool newQueued = false;
                        requestState = state;
                        if (oldQueued != newQueued)
                        {
                            if (oldQueued)
                            {
                                completedEvent.Set();
                            }
                            else if (completedEvent == null)
                            {
                                completedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
                            }
                            else
                            {
                                completedEvent.Reset();
                            }
                        }
                        break;
                    }
                }
            }
             finally
            {
                Monitor.Exit(@lock);
            }
        }


        /// <summary>
        /// Marks the request Completed directly, without SetState's transition check, and sets the
        /// event if one exists, so waiters wake up with the exception already available.
        /// </summary>
        internal void SetError(Exception exception)
        {
            Monitor.Enter(@lock);
            try
            {
                requestState = RequestState.Completed;
                licenseException = exception;
                if (completedEvent != null)
                {
                    completedEvent.Set();
                }
            }
             finally
            {
                Monitor.Exit(@lock);
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Subclasses report failure by throwing; Execute catches the exception.
        /// </summary>
        protected abstract void DoRequest();

        private object @lock = new object();
    }
}
