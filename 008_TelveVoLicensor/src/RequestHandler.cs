using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Security.Principal;
using System.IO.IsolatedStorage;

namespace TelveVo.Licensor
{
    /// <summary>
    /// A static class for handling all types of license-related requests.
    /// </summary>
    internal class RequestHandler
    {
        /// <summary>
        /// A timer callback method for license renewals.
        /// </summary>
        /// <param name="state">Unused parameter</param>
        static private void RenewalTimerCallback(Object state)
        {
            // Entered from the renewal timer. The countdown starts at 300 and drops by one per
            // pass of the loop below, with each pass sleeping about a second, so a failing renewal
            // keeps retrying for roughly five minutes.
            UpdateLicensesRequest request = null;
            int countdown = 5 * 60;

            // Yield if we are in the grace period countdown.
            lock (registrationLock)
            {
                // A non-negative gracePeriodCountdown means an earlier callback is still counting
                // down. Returning here keeps two timer ticks from running countdown loops side by
                // side.
                if (gracePeriodCountdown >= 0)
                    return;
            }

            // Try to renew.
            try
            {
                // Create and execute an update licenses request.
                request = new UpdateLicensesRequest();
                // ExecuteRequest queues the request and blocks until it finishes. When it returns
                // without throwing, the licenses are renewed and the countdown loop is skipped.
                RequestHandler.ExecuteRequest(request);
                return;
            }
            catch (LicenseException)
            {
                // Queue the request; result will be handled next round.
                request = new UpdateLicensesRequest();
                // A request cannot be queued twice, because QueueRequest rejects any state other
                // than NotQueued. That is why a fresh request is built here instead of reusing the
                // one that failed.
                RequestHandler.QueueRequest(request);
            }

            // The loop ends on a successful renewal or after 301 passes (countdown from 300 down
            // to 0). After the last pass gracePeriodCountdown stays at 0, so GracePeriodExpired
            // returns true from then on.
            while (countdown >= 0)
            {
                // Process completed renewal requests.
                if (request.GetState() == RequestState.Completed)
                {
                    // If the operation was successful, notify that
                    // all licenses were renewed and exit the loop.
                    if (request.GetException() == null)
                    {
                        // Clients are notified while registrationLock is held, so a client
                        // callback that needs this lock from another thread will block until the
                        // notification finishes.
                        lock (registrationLock)
                        {
                            foreach (LicensorClientEntry clientEntry
                                in licensorClients.Values)
                            {
                                clientEntry.NotifyRenewed();
                            }
                            // Setting the countdown to -1 marks the end of the grace period. The
                            // next timer tick will then attempt a renewal instead of yielding.
                            gracePeriodCountdown = -1;
                            // The return sits inside the lock, and the lock is still released on
                            // the way out.
                            return;
                        }
                    }

                    // Otherwise, queue another request.
                    request = new UpdateLicensesRequest();
                    // The finished request is replaced with a new one. Polling continues without
                    // resetting the countdown, so a renewal that keeps failing still runs out
                    // after the same five minutes.
                    RequestHandler.QueueRequest(request);
                }

                // This runs on every pass, including passes where the request is still pending.
                // Clients therefore get a failure notice with the remaining seconds about once per
                // second.
                lock (registrationLock)
                {
                    // Update the countdown value.
                    gracePeriodCountdown = countdown;

                    // Notify all registered clients of renewal failure.
                    foreach (LicensorClientEntry clientEntry
                        in licensorClients.Values)
                    {
                        // The value passed is the number of seconds still left before the grace
                        // period ends.
                        clientEntry.NotifyRenewalFailure(gracePeriodCountdown);
                    }
                    
                };

                // Sleep for a while.
                Thread.Sleep(1000);
                
                // Decrement countdown.
                --countdown;
            }
        }

        /// <summary>
        /// Thread function for executing queued licensor requests.
        /// </summary>
        /// <param name="state">Unused parameter.</param>
        static void LicensorThreadProc(Object state)
        {
            // A work item is posted for every queued request, but executionLock lets only one
            // worker drain the queue at a time. A worker that finds the queue already empty simply
            // exits.
            Request request = null;

            // Grab culture information and set up appropriate environment.
            I18n i18n = (I18n)state;
            // The state object is the I18n instance created in QueueRequest, so the cast assumes
            // that is the only way this procedure is started.
            i18n.SetLocale();

            // Claim thread execution lock.
            Monitor.Enter(executionLock);

            // Requests run in the order they were queued. queueLock is held only while dequeuing,
            // so other threads can enqueue while a request is executing.
            try
            {
                // Run queued requests.
                while (true)
                {
                    // Check for enqueued requests and pick up next one.
                    lock (queueLock)
                    {
                        // Ending the loop when the queue is empty is the normal exit. Requests
                        // that arrive later are picked up by their own work item.
                        if (requestQueue.Count == 0)
                            break;
                        request = requestQueue.Dequeue();
                        request.SetState(RequestState.Processing);
                    }
                    // Execute runs outside queueLock so a slow server call does not block
                    // QueueRequest.
                    request.Execute();
                }
            }
            catch
            {
                // If a serious error, flush the queue.
                lock (queueLock)
                {
                    while (requestQueue.Count > 0)
                    {
                        // This code is reached only after an exception escapes Execute. After a
                        // normal exit, requests queued since the loop ended are left to their own
                        // work item. Every remaining request is failed so that threads waiting on
                        // it do not block forever.
                        request = requestQueue.Dequeue();
                        request.SetError(new Exception());
                    }
                }
                throw;
            }
            finally
            {
                // Release thread execution lock.
                Monitor.Exit(executionLock);
            }
        }

        /// <summary>
        /// Process list of clients to be registered or deregistered.
        /// NOTE: Requires that the registrationLock be locked before calling.
        /// </summary>
        static private void ProcessPendingRegistrations()
        {
            // The lock is re-entrant on the same thread, so callers that already hold
            // registrationLock can call this.
            lock (registrationLock)
            {
                // While clients are being notified, pending registrations must stay queued.
                // Applying them now would change the client lists being enumerated.
                if (!notifyingClients)
                {
                    foreach (PendingRegistration pendingRegistration
                        in pendingRegistrations)
                    {
                        // Pending entries are applied in arrival order, so a register followed by
                        // an unregister for the same client cancels out.
                        if (pendingRegistration.Register)
                            RegisterClient(pendingRegistration.FeatureName,
                                pendingRegistration.FeatureVersion,
                                pendingRegistration.Client);
                        else
                            UnregisterClient(pendingRegistration.FeatureName,
                                pendingRegistration.FeatureVersion,
                                pendingRegistration.Client);
                    }

                    // The list can be cleared safely because notifyingClients is false at this
                    // point. The Register and Unregister calls above apply their changes directly
                    // and do not add to this list.
                    pendingRegistrations.Clear();
                }
            }
        }

        /// <summary>
        /// Check if current user has Administrative priviledges.
        /// </summary>
        /// <returns>True if user is an admin, otherwise false.</returns>
        static private bool CheckUserAdmin()
        {
            WindowsIdentity currentUser = null;
            WindowsPrincipal currentPrincipal = null;
            bool isAdmin = false;

            // Obtain user information.
            currentUser = WindowsIdentity.GetCurrent();
            currentPrincipal = new WindowsPrincipal(currentUser);
            // This checks the role claims of the current Windows identity. Under UAC, a
            // non-elevated process run by an administrator can get false here.
            isAdmin = currentPrincipal.IsInRole(WindowsBuiltInRole.Administrator);

            return isAdmin;
        }

        /// <summary>
        /// Set license server port number.
        /// </summary>
        /// <param name="portNumber">The new port number.</param>
        static public void SetPortNumber(int portNumber)
        {
            // The port is written without licenseServerInfoLock, unlike SetLicenseServer.
            licenseServerPort = portNumber;
        }

        /// <summary>
        /// Cleanup static data and release the VLS runtime.
        /// </summary>
        static public void Terminate()
        {
            // The reference count is decremented without a lock. Only the call that brings it to
            // zero stops the timer and frees the runtime.
            --shareCount;

            if (shareCount == 0)
            {
                unsafe
                {
                    // Stop renewal timer.
                    if (renewalTimer != null)
                    {
                        // The as-cast and the null-conditional Dispose only run the dispose when
                        // the timer implements IDisposable.
                        IDisposable disposable = renewalTimer as IDisposable;
                        disposable?.Dispose();
                        renewalTimer = null;
                    }

                    // Free VLS runtime.
                    if (Module1.VLScleanup() != 0)
                        throw new LicenseSystemException();
                }
            }
        }

        /// <summary>
        /// Check if static data has been initialized.
        /// </summary>
        /// <returns>True if static data is initialized, otherwise false.</returns>
        static public bool IsInitialized()
        {
            // Only Terminate changes shareCount, so this stays true until the share count has
            // dropped back to zero.
            return shareCount > 0;
        }

        /// <summary>
        /// Check if we are in local mode (i.e. if the license server was only
        /// used for reading but never for writing).
        /// </summary>
        /// <returns>True if we are in local mode, otherwise false.</returns>
        static public bool IsLocalMode()
        {
            return useConfigFile;
        }

        /// <summary>
        /// Start the licensing runtime and read the stored settings for the first user; later
        /// users are only counted (see Terminate).
        /// </summary>
        /// <param name="useConfigFile">True for a client, which works from the settings file
        /// (see IsLocalMode).</param>
        static public void Initialize(bool useConfigFile)
        {
            if (shareCount == 0)
            {
                unsafe
                {
                    Request.ProcessError(Module1.VLSinitialize());
                }
                RequestHandler.useConfigFile = useConfigFile;
                ReadConfiguration();
                renewalTimer = new Timer(RenewalTimerCallback, null, renewalPeriod, renewalPeriod);
            }
            ++shareCount;
        }

        /// <summary>
        /// Read the persistent license server information and installed licenses written by
        /// WriteConfiguration. A missing or unreadable file leaves the settings as they are; a
        /// stored license that no longer decodes and verifies is dropped.
        /// </summary>
        static public void ReadConfiguration()
        {
            LicensorSettings settings = null;
            XmlSerializer serializer = new XmlSerializer(typeof(LicensorSettings));
            IsolatedStorageFileStream settingsStream = null;
            IsolatedStorageFile storageArea = null;

            try
            {
                storageArea = IsolatedStorageFile.GetMachineStoreForAssembly();
                try
                {
                    if (storageArea.GetFileNames("LicensorSharedSettings.xml").Length == 0)
                        return;
                    settingsStream = new IsolatedStorageFileStream(
                        "LicensorSharedSettings.xml",
                        FileMode.Open, FileAccess.Read, storageArea);
                    try
                    {
                        settings = (LicensorSettings)serializer.Deserialize(settingsStream);
                    }
                    finally
                    {
                        settingsStream.Close();
                    }
                }
                finally
                {
                    storageArea.Close();
                }
            }
            catch (IOException)
            {
                return;
            }
            catch (InvalidOperationException)
            {
                // Not a settings document.
                return;
            }

            SetLicenseServer(settings.UseLicenseServer, settings.LicenseServerName,
                settings.LicenseServerPort);
            lock (licenseServerInfoLock)
            {
                installedLicenses.Clear();
            }
            foreach (String licenseString in settings.InstalledLicenses ?? new String[0])
            {
                try
                {
                    AddLicenseRequest.InstallLicense(licenseString);
                }
                catch (LicenseException)
                {
                }
            }
        }

        /// <summary>
        /// Direct the licensing runtime to the local license store.
        /// </summary>
        /// <returns>True if the local store can be used.</returns>
        static public bool TryUseInternalLicenseStore()
        {
            contactsLicenseServer = false;
            unsafe
            {
                return Module1.VLSuseServer(null) == 0;
            }
        }

        /// <summary>
        /// Direct the licensing runtime to the configured license server.
        /// </summary>
        /// <returns>True if a license server is configured and can be used.</returns>
        static public bool TryUseNetworkLicenseStore()
        {
            String server;

            lock (licenseServerInfoLock)
            {
                if (!useLicenseServer || String.IsNullOrEmpty(licenseServerHost))
                    return false;
                server = licenseServerHost + ":" + licenseServerPort;
            }
            contactsLicenseServer = true;
            unsafe
            {
                return Module1.VLSuseServer(server) == 0;
            }
        }

        /// <summary>
        /// True while the runtime is directed to the license server rather than the local store.
        /// </summary>
        static public bool ContactsLicenseServer
        {
            get { return contactsLicenseServer; }
        }

        /// <summary>
        /// Update persistent license server information.
        /// </summary>
        static public void WriteConfiguration()
        {
            // Builds the settings snapshot under licenseServerInfoLock, then writes it to the
            // machine-wide isolated store, replacing any earlier file.
            LicensorSettings settings = null;
            XmlSerializer serializer = null;
            List<String> cleanStrings = null;
            IsolatedStorageFileStream settingsStream = null;
            IsolatedStorageFile storageArea = null;

            // Create a new settings object and populate it with server values.
            serializer = new XmlSerializer(typeof(LicensorSettings));
            settings = new LicensorSettings();
            lock (licenseServerInfoLock)
            {
                settings.UseLicenseServer = useLicenseServer;
                settings.LicenseServerName = licenseServerHost;
                settings.LicenseServerPort = licenseServerPort;
                // Entries that have a hash code are written as "[hash]:license". For example, hash
                // "AB12" with license "XYZ" becomes "[AB12]:XYZ". Entries without a hash code keep
                // only the license string.
                cleanStrings = new List<String>();
                foreach (String key in installedLicenses.Keys)
                {
                    foreach (LicenseEntry entry in installedLicenses[key])
                    {
                        if (entry.HashCode != null)
                        {
                            cleanStrings.Add(
                                String.Format("[{0}]:{1}", entry.HashCode, entry.LicenseString));
                        }
                        else
                        {
                            cleanStrings.Add(entry.LicenseString);
                        }
                    }
                }
                settings.InstalledLicenses = cleanStrings.ToArray();
            }

            // Write settings data to isolated storage.
            try
            {
                // The store is machine-scoped and tied to this assembly's identity, so every user
                // on the machine shares the same settings file.
                storageArea = IsolatedStorageFile.GetMachineStoreForAssembly();

                try
                {
                    // FileMode.Create truncates any existing file, so an exception partway through
                    // serializing leaves a partial file behind.
                    settingsStream = new IsolatedStorageFileStream(
                        "LicensorSharedSettings.xml",
                        FileMode.Create, FileAccess.Write, storageArea);

                    try
                    {
                        serializer.Serialize(settingsStream, settings);
                    }
                    finally
                    {
                        settingsStream.Close();
                    }
                }
                finally
                {
                    // The nested finally blocks close the stream before the store, even when
                    // serialization throws.
                    storageArea.Close();
                }
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Write default settings to isolated storage.
        /// </summary>
        static public void WriteDefaultSettings()
        {

        }

        /// <summary>
        /// Query the status of the license server. A return value of
        /// NetworkServerStatus.ServerConnected only means that the server
        /// could be contacted without errors the last time a licensor request
        /// was attempted using the server. It does NOT mean that there is
        /// currently an open connection to the server, and does not in any way
        /// guarantee that the server is alive at the moment.
        /// 
        /// The value NetworkServerStatus.ServerNotDefined indicates that
        /// SetLicenseServer was called without having called
        /// SetConfigurationLocation first, or if the configuration file
        /// could not be parsed properly.
        /// </summary>
        /// <returns>
        /// NetworkServerStatus.ServerNotDefined, NetworkServerStatus.ServerNotConnected,
        /// or NetworkServerStatus.ServerConnected.
        /// </returns>
        static public NetworkServerStatus GetServerStatus()
        {
            NetworkServerStatus result;

            lock (licenseServerInfoLock)
            {
                // ServerNotDefined takes priority. A server is reported as connected only if a
                // request has been attempted since the last SetLicenseServer call and that request
                // succeeded.
                if (!useLicenseServer)
                    result = NetworkServerStatus.ServerNotDefined;
                else if (!licenseServerConnectionAttempted ||
                    licenseServerErrorOccurred)
                    result = NetworkServerStatus.ServerNotConnected;
                else
                    result = NetworkServerStatus.ServerConnected;
            }

            return result;
        }

        /// <summary>
        /// Call this method to notify this object that a licensor request has
        /// been processed with the license server. This method can be used by
        /// clients to update this object's semi-transparent cache of the client
        /// settings as well as the known state of the
        ///  license server.
        /// </summary>
        /// <param name="succeeded">Whether or not the last license server
        /// request could be processing without errors.</param>
        static public void SetLastNetworkAccessStatus(bool succeeded)
        {
            lock (licenseServerInfoLock)
            {
                // Only the most recent attempt counts. One success after earlier failures is
                // enough to report ServerConnected.
                licenseServerConnectionAttempted = true;
                licenseServerErrorOccurred = !succeeded;
            }
        }

        /// <summary>
        /// Registers a client with the license handler, to be notified of
        /// events for a particular license feature.
        /// </summary>
        /// <param name="featureName">The name of the feature.</param>
        /// <param name="featureVersion">The version of the feature.</param>
        /// <param name="client">The client to return notifications to.</param>
        static public void RegisterClient(String featureName, String featureVersion,
            ILicenseClient client)
        {
            String featurePlusVersion = null;
            List<ILicenseClient> clientList = null;

            lock (registrationLock)
            {
                // If we are currently notifying deferral, postpone registration.
                if (notifyingClients)
                {
                    // Deferring the registration while clients are being notified avoids changing
                    // the client list during its foreach enumeration, which would throw.
                    PendingRegistration registration = new PendingRegistration(
                        true, featureName, featureVersion, client);
                    pendingRegistrations.Add(registration);
                    return;
                }

                // First concatenate the feature name and version.
                featurePlusVersion = featureName + ',' + featureVersion;

                // A null client is only reference-counted per feature. That count later makes
                // QueryClientDeactivateLicense refuse deactivation for features with no real
                // client.
                if (client == null)
                {
                    int count;
                    if (nullRegisteredClients.ContainsKey(featurePlusVersion))
                        count = nullRegisteredClients[featurePlusVersion];
                    else
                        count = 0;
                    // The key is "name,version", for example "Editor,2.0". Each null registration
                    // adds one to the count.
                    nullRegisteredClients[featurePlusVersion] = count+1;
                }
                else
                {
                    // Then look up table of deactivatable features.
                    if (registeredClients.ContainsKey(featurePlusVersion))
                    {
                        // Add the client to the existing list.
                        clientList = registeredClients[featurePlusVersion];
                    }
                    else
                    {
                        // Create a new client list.
                        clientList = new List<ILicenseClient>();

                        // Add the client list to the dictionary.
                        registeredClients.Add(featurePlusVersion, clientList);
                    }

                    // Add the client to the list.
                    clientList.Add(client);
                }
            }
        }

        /// <summary>
        /// Removes a client's registration with the license handler.
        /// </summary>
        /// <param name="featureName">The name of the feature.</param>
        /// <param name="featureVersion">The version of the feature.</param>
        /// <param name="client">The client to unregister.</param>
        static public void UnregisterClient(String featureName, String featureVersion,
            ILicenseClient client)
        {
            // Mirrors RegisterClient. Unregistering an entry that is not registered does nothing.
            String featurePlusVersion = null;
            List<ILicenseClient> clientList = null;

            lock (registrationLock)
            {
                // If we are currently notifying deferral, postpone unregistration.
                if (notifyingClients)
                {
                    PendingRegistration registration = new PendingRegistration(
                        false, featureName, featureVersion, client);
                    pendingRegistrations.Add(registration);
                    return;
                }

                // First concatenate the feature name and version.
                featurePlusVersion = featureName + ',' + featureVersion;

                // Then lookup deactivatable features.
                if (client == null)
                {
                    int count;
                    if (nullRegisteredClients.ContainsKey(featurePlusVersion))
                    {
                        count = nullRegisteredClients[featurePlusVersion];
                        // When the count falls to zero the key is removed, so the ContainsKey
                        // check in the query also implies a count greater than zero.
                        if (count > 1)
                            nullRegisteredClients[featurePlusVersion] = count-1;
                        else
                            nullRegisteredClients.Remove(featurePlusVersion);
                    }
                }
                else
                {
                    // Then look up table of deactivatable features.
                    if (registeredClients.ContainsKey(featurePlusVersion))
                    {
                        // Remove the client from the list.
                        clientList = registeredClients[featurePlusVersion];
                        // List.Remove removes one occurrence of the client, so a client registered
                        // twice needs two unregister calls. An empty list stays in the dictionary.
                        clientList.Remove(client);
                    }
                }
            }
        }

        /// <summary>
        /// Query whether or not all clients associated with a feature can be
        /// deactivated.
        /// </summary>
        /// <param name="featureName">The name of the feature.</param>
        /// <param name="featureVersion">The version of the feature.</param>
        /// <returns>True if all relevant clients can be deactivated, otherwise false.</returns>
        static public bool QueryClientDeactivateLicense(String featureName, String featureVersion)
        {
            // Answers true only if every real client agrees. The scan stops at the first refusal,
            // so later clients are not asked.
            String featurePlusVersion = null;
            bool returnValue = false;
            List<ILicenseClient> clientList = null;
            ILicenseClient client = null;

            // Lock the registration list.
            lock (registrationLock)
            {
                // Set the notification flag.
                notifyingClients = true;

                // Set default return value of query to "can deactivate".
                returnValue = true;

                // The flag is cleared in a finally block so that a client exception cannot leave
                // registrations deferred forever.
                try
                {
                    // First concatenate the feature name and version.
                    featurePlusVersion = featureName + ',' + featureVersion;

                    // Then lookup deactivatable features.
                    if (registeredClients.ContainsKey(featurePlusVersion))
                    {
                        // Get a list of all clients associated with the feature.
                        clientList = registeredClients[featurePlusVersion];

                        // Query availability of all clients
                        foreach (ILicenseClient licClient in clientList)
                        {
                            client = licClient;
                            if (!client.QueryDeactivateLicense(featureName, featureVersion))
                            {
                                returnValue = false;
                                break;
                            }
                        }
                    }
                    else if (nullRegisteredClients.ContainsKey(featurePlusVersion) && 
                        nullRegisteredClients[featurePlusVersion] > 0)
                    {
                        // The null-count branch is only reached when the feature has no
                        // real-client entry. After any real client has registered, the key exists
                        // in registeredClients even if its list is empty, and null registrations
                        // are then ignored.
                        returnValue = false;
                    }
                }
                finally
                {
                    // Reset the notification flag.
                    notifyingClients = false;
                    // Registrations that clients requested during the callbacks are applied now,
                    // while registrationLock is still held.
                    ProcessPendingRegistrations();
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Deactivates all clients associated with a feature.
        /// </summary>
        /// <param name="featureName">The name of the feature.</param>
        /// <param name="featureVersion">The version of the feature.</param>
        static public void DeactivateClientLicense(String featureName, String featureVersion)
        {
            String featurePlusVersion = null;
            List<ILicenseClient> clientList = null;
            ILicenseClient client = null;

            // Lock the registration list.
            lock (registrationLock)
            {
                // Set the notification flag.
                notifyingClients = true;

                // If a client throws, the clients after it in the list are not deactivated, and
                // the exception reaches the caller.
                try
                {
                    // First concatenate the feature name and version.
                    featurePlusVersion = featureName + ',' + featureVersion;

                    // Then lookup deactivatable features.
                    if (registeredClients.ContainsKey(featurePlusVersion))
                    {
                        // Get a list of all clients associated with the feature.
                        clientList = registeredClients[featurePlusVersion];

                        // Deactivate all clients.
                        foreach (ILicenseClient licClient in clientList)
                        {
                            client = licClient;
                            client.DeactivateLicense(featureName, featureVersion);
                        }
                    }
                }
                finally
                {
                    // Reset the notification flag.
                    notifyingClients = false;
                    ProcessPendingRegistrations();
                }
            }
        }

        /// <summary>
        /// Notifies all clients associated with a feature that its license
        /// has been deactivated.
        /// </summary>
        /// <param name="featureName">The name of the feature.</param>
        /// <param name="featureVersion">The version of the feature.</param>
        static public void NotifyClientLicenseDeactivated(String featureName, String featureVersion)
        {
            String featurePlusVersion = null;
            List<ILicenseClient> clientList = null;
            ILicenseClient client = null;

            // Lock the registration list.
            lock (registrationLock)
            {
                // Set the notification flag.
                notifyingClients = true;

                // If a client throws, the clients after it in the list are not notified.
                try
                {
                    // First concatenate the feature name and version.
                    featurePlusVersion = featureName + ',' + featureVersion;

                    // Then lookup deactivatable features.
                    if (registeredClients.ContainsKey(featurePlusVersion))
                    {
                        // Get a list of all clients associated with the feature.
                        clientList = registeredClients[featurePlusVersion];

                        // Notify all clients that the license was dectivated.
                        foreach (ILicenseClient licClient in clientList)
                        {
                            client = licClient;
                            client.NotifyLicenseDeactivated(featureName, featureVersion);
                        }
                    }
                }
                finally
                {
                    // Reset the notification flag.
                    notifyingClients = false;
                    ProcessPendingRegistrations();
                }
            }
        }

        /// <summary>
        /// Suspends all clients associated with a feature.
        /// </summary>
        /// <param name="featureName">The name of the feature.</param>
        /// <param name="featureVersion">The version of the feature.</param>
        static public void SuspendClientLicense(String featureName, String featureVersion)
        {
            List<ILicenseClient> clientList = null;

            // Lock the registration list.
            lock (registrationLock)
            {
                // Set the notification flag.
                notifyingClients = true;

                try
                {
                    // First concatenate the feature name and version.
                    String featurePlusVersion = featureName + ',' + featureVersion;

                    // Then lookup deactivatable features.
                    if (registeredClients.ContainsKey(featurePlusVersion))
                    {
                        // Get a list of all clients associated with the feature.
                        clientList = registeredClients[featurePlusVersion];

                        // Suspend all clients.
                        int lastSuspended = -1;

                        // Suspension is all or nothing. If one client throws, the clients already
                        // suspended are resumed in reverse order before the exception is rethrown.
                        try
                        {
                            for (int i = 0; i < clientList.Count; i++)
                            {
                                clientList[i].SuspendLicense(featureName, featureVersion);
                                lastSuspended = i;
                            }
                        }
                        catch (Exception)
                        {
                            // Resume clients that were suspended.
                            for (int i = lastSuspended; i >= 0; i--)
                            {
                                // lastSuspended points at the last client whose SuspendLicense
                                // returned. The client that threw is not resumed.
                                clientList[i].ResumeLicense(featureName, featureVersion);
                            }

                            // Rethrow the exception.
                            throw;
                        }
                    }
                }
                finally
                {
                    // Reset the notification flag.
                    notifyingClients = false;
                    ProcessPendingRegistrations();
                }
            }
        }

        /// <summary>
        /// Resumes all clients associated with a feature.
        /// </summary>
        /// <param name="featureName">The name of the feature.</param>
        /// <param name="featureVersion">The version of the feature.</param>
        static public void ResumeClientLicense(String featureName, String featureVersion)
        {
            String featurePlusVersion = null;
            List<ILicenseClient> clientList = null;
            ILicenseClient client = null;

            // Lock the registration list.
            lock (registrationLock)
            {
                // Set the notification flag.
                notifyingClients = true;

                try
                {
                    // First concatenate the feature name and version.
                    featurePlusVersion = featureName + ',' + featureVersion;

                    // Then lookup deactivatable features.
                    if (registeredClients.ContainsKey(featurePlusVersion))
                    {
                        // Get a list of all clients associated with the feature.
                        clientList = registeredClients[featurePlusVersion];

                        // Resume all clients.
                        foreach (ILicenseClient licClient in clientList)
                        {
                            client = licClient;

                            // We need to catch this exception to avoid causing the
                            // client to get confused about license deactivation
                            // during a suspend.
                            try
                            {
                                // Each client's failure is ignored so that every client in the
                                // list still gets its resume call.
                                client.ResumeLicense(featureName, featureVersion);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                finally
                {
                    // Reset the notification flag.
                    notifyingClients = false;
                    ProcessPendingRegistrations();
                }
            }
        }

        /// <summary>
        /// Adds a Licensor client and monitors it for events.
        /// </summary>
        /// <param name="client">The client to add.</param>
        /// <returns>True if client was added, false if it was already remembered.</returns>
        static public bool AddLicensorClient(ILicensorClient client)
        {
            lock (registrationLock)
            {
                // Each client is stored at most once. A duplicate add is reported through the
                // return value instead of an exception.
                if (licensorClients.ContainsKey(client))
                {
                    return false;
                }
                else
                {
                    licensorClients.Add(client, new LicensorClientEntry(client));
                    return true;
                }
            }
        }

        /// <summary>
        /// Removes a Licensor client from monitor list.
        /// </summary>
        /// <param name="client">The client to remove.</param>
        /// <returns>
        /// True if client was remembered and removed, false if it
        /// wasn't previously remembered.
        /// </returns>
        static public bool RemoveLicensorClient(ILicensorClient client)
        {
            LicensorClientEntry entry = null;

            lock (registrationLock)
            {
                if (!licensorClients.ContainsKey(client))
                {
                    return false;
                }
                else
                {
                    entry = licensorClients[client];
                    // Pending notifications are cancelled before the entry is removed, so the
                    // removed client gets no further callbacks from this entry.
                    entry.CancelNotification();
                    licensorClients.Remove(client);
                    return true;
                }
            }
        }

        /// <summary>
        /// Accept and remember a new license string.
        /// </summary>
        /// <param name="decodedString">The decoded license string.</param>
        static public void AddLicenseString(String cleanString,
            String decodedString, String hashCode)
        {
            // Stores the license under the key "feature$version", for example "Editor$2.0".
            // Strings that fail to parse are dropped without any error.
            List<LicenseEntry> licenseEntries = null;
            String keyString = null;
            Int32 indexInDict;
            LicenseEntry entry = default(LicenseEntry);
            String feature = null;
            String featureVersion = null;

            lock (licenseServerInfoLock)
            {
                entry.LicenseString = cleanString;
                entry.DecodedString = decodedString;
                entry.HashCode = hashCode;
                if (Licensor.ParseDecodedString(decodedString,
                    out feature, out featureVersion,
                    out entry.ExpirationDate, out entry.IsExclusive))
                {
                    // Store license in table.
                    keyString = feature + '$' + featureVersion;
                    if (installedLicenses.ContainsKey(keyString))
                        licenseEntries = installedLicenses[keyString];
                    else
                    {
                        licenseEntries = new List<LicenseEntry>();
                        installedLicenses[keyString] = licenseEntries;
                    }
                    // Each list stays sorted through a binary-search insert. An entry that
                    // compares equal to an existing one is not added again. Sorting depends on
                    // LicenseEntry's comparison.
                    indexInDict = licenseEntries.BinarySearch(entry);
                    if (indexInDict < 0)
                        licenseEntries.Insert(~indexInDict, entry);
                }
            }
        }

        /// <summary>
        /// Helper function for LicensorRequestHandler.
        /// </summary>
        static public String FindLicenseCode(String hashCode, String featureVersion)
        {
            String result = null;

            lock (licenseServerInfoLock)
            {
                result = null;
                // The lookup uses the key exactly as given. Installed entries are stored under
                // "feature$version", so callers must pass that combined form.
                if (installedLicenses.ContainsKey(featureVersion))
                {
                    foreach (LicenseEntry entry in installedLicenses[featureVersion])
                    {
                        // Returns the first entry whose hash code matches, or null if none does.
                        if (entry.HashCode == hashCode)
                        {
                            result = entry.DecodedString;
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Helper function for LicensorRequestHandler.
        /// </summary>
        static public bool RemoveLicenseCode(String hashCode, String featureVersion)
        {
            Int32 index = 0;
            List<LicenseEntry> licenseList = null;

            lock (licenseServerInfoLock)
            {
                // Removes only the first match. An emptied list stays in the dictionary, so
                // GetLicenseCount still counts its key.
                if (installedLicenses.ContainsKey(featureVersion))
                {
                    licenseList = installedLicenses[featureVersion];
                    for (index = 0; index < licenseList.Count; index++)
                    {
                        LicenseEntry entry = licenseList[index];
                        if (entry.HashCode == hashCode)
                        {
                            licenseList.RemoveAt(index);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Helper function for LicensorRequestHandler.
        /// </summary>
        static public int GetLicenseCount()
        {
            int result = 0;

            lock (licenseServerInfoLock)
            {
                // This counts feature/version keys, not individual license entries.
                result = installedLicenses.Count;
            }

            return result;
        }

        /// <summary>
        /// Execute a licensor request.
        /// </summary>
        /// <param name="request">The request to execute.</param>
        static public void ExecuteRequest(Request request)
        {
            // The request is waited on after it is queued. An exception raised while executing on
            // the worker is rethrown here on the caller's thread.
            RequestHandler.QueueRequest(request);
            RequestHandler.WaitForRequest(request);
        }

        /// <summary>
        /// Queue a licensor request and return.
        /// </summary>
        /// <param name="request">The request to queue.</param>
        static public void QueueRequest(Request request)
        {
            // A request can be queued only from the NotQueued state. After that it moves to Queued,
            // then Processing, then Completed.
            if (request.GetState() != RequestState.NotQueued)
                throw new InvalidOperationException();

            lock (queueLock)
            {
                requestQueue.Enqueue(request);
                request.SetState(RequestState.Queued);
                // Each queued request posts a worker item. executionLock keeps the workers from
                // running requests at the same time.
                ThreadPool.QueueUserWorkItem(LicensorThreadProc, new I18n());
            }
        }

        /// <summary>
        /// Wait for a queued request to complete.
        /// </summary>
        /// <param name="request">The request to await.</param>
        static public void WaitForRequest(Request request)
        {
            Exception exception = null;

            // Throw error if inactive.
            if (request.GetState() == RequestState.NotQueued)
                throw new InvalidOperationException();

            // A request that has already completed is waited on too (WaitForCompletion returns at
            // once), so its exception is rethrown rather than lost.
            // Grab the exception and release the request.
            request.WaitForCompletion();
            // The exception is read before Close, because Close releases the request.
            exception = request.GetException();
            request.Close();

            // If an exception was raised, rethrow it.
            if (exception != null)
                throw exception;
        }

        /// <summary>
        /// Check if the grace period has expired.
        /// </summary>
        /// <returns>True if grace period expired, otherwise false.</returns>
        static public bool GracePeriodExpired()
        {
            lock (registrationLock)
            {
                // Only the end of a full countdown leaves the value at zero. Both -1 (idle) and
                // positive values (still counting) return false.
                return gracePeriodCountdown == 0;
            }
        }

        /// <summary>
        /// Check if license server should be used
        /// </summary>
        static public bool UseLicenseServer
        {
            get
            {
                bool result;

                lock (licenseServerInfoLock)
                {
                    result = useLicenseServer;
                }

                return result;
            }
        }

        /// <summary>
        /// Get configured license server host string.
        /// </summary>
        static public string LicenseServerHost
        {
            get
            {
                string result;

                lock (licenseServerInfoLock)
                {
                    result = licenseServerHost;
                }

                return result;
            }
        }

        /// <summary>
        /// Get configured license server port number.
        /// </summary>
        static public int LicenseServerPort
        {
            get
            {
                int result;

                lock (licenseServerInfoLock)
                {
                    result = licenseServerPort;
                }

                return result;
            }
        }

        /// <summary>
        /// Set whether or not to use the license server, and any associated
        /// connection information.
        /// </summary>
        static public void SetLicenseServer(bool useLicenseServer, string serverHost,
            int serverPort)
        {
            lock (licenseServerInfoLock)
            {
                RequestHandler.useLicenseServer = useLicenseServer;
                licenseServerHost = serverHost;
                licenseServerPort = serverPort;
                // Changing the server resets the connection status, so GetServerStatus reports
                // ServerNotConnected until a new request succeeds.
                licenseServerConnectionAttempted = false;
                licenseServerErrorOccurred = false;
            }
        }

        /// <summary>
        /// The number of active users of the shared runtime. Terminate frees the runtime when this
        /// reaches zero.
        /// </summary>
        static private int shareCount = 0;
        static private object queueLock = new object();
        static private object executionLock = new object();
        static private object licenseServerInfoLock = new object();
        static private Queue<Request> requestQueue =
            new Queue<Request>();

        static bool useLicenseServer = false;
        static bool licenseServerConnectionAttempted = false;
        static bool licenseServerErrorOccurred = false;
        static string licenseServerHost = null;
        static int licenseServerPort = 5093; //Set a default LS port
        static Dictionary<String, List<LicenseEntry> > installedLicenses =
            new Dictionary<String, List<LicenseEntry> >();

        static Timer renewalTimer = null;
        /// <summary>
        /// -1 means no grace period is active. A value from 300 down to 1 gives the seconds left,
        /// and 0 means the grace period has expired.
        /// </summary>
        static int gracePeriodCountdown = -1;

        static private object registrationLock = new object();
        static private Dictionary<String, List<ILicenseClient> > registeredClients
            = new Dictionary<string, List<ILicenseClient>>();
        static private Dictionary<string, int> nullRegisteredClients = new Dictionary<string, int>();
        static private List<PendingRegistration> pendingRegistrations
            = new List<PendingRegistration>();
        static private Dictionary<ILicensorClient, LicensorClientEntry> licensorClients
            = new Dictionary<ILicensorClient, LicensorClientEntry>();
        static private Dictionary<String, bool> knownHashCodes
            = new Dictionary<string, bool>();
        /// <summary>
        /// This is true only while registrationLock is held inside a notify method. Register and
        /// unregister calls made during that time go to pendingRegistrations.
        /// </summary>
        static private bool notifyingClients = false;
        static private bool useConfigFile = false;
        static private bool contactsLicenseServer = false;
        /// <summary>
        /// Milliseconds between license renewals; a failed renewal starts the five-minute grace
        /// countdown of RenewalTimerCallback.
        /// </summary>
        static private int renewalPeriod = 60 * 1000;
    }
}
