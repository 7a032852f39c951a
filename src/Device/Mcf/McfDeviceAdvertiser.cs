/*
 * Makes this PC discoverable over MCF and turns requests from remote devices into actions. A start
 * intent whose extra data has type "start" is raised as ConnectionRequestReceived, carrying a
 * LocalPc device built from that data. A check-package request saves the requester's id and
 * package name in CurrentDeviceId and CheckPackage. It then replies with the version of that
 * package installed here: at once if the manager has already found the requester, otherwise when
 * discovery reports it. Discovery for that reply runs under a 20-second timer that stops it when
 * it fires.
 */
using Quavilor.SecondScreen.MCF;
using Quavilor.SecondScreen.MCF.Message;
using System;
using System.Linq;
using Windows.Foundation;
using Windows.Management.Deployment;
using Windows.System.Threading;

namespace Quavilor.SecondScreen.Device.Mcf
{
    /// <summary>
    /// Its only state is the id of the device awaiting a reply, the package it asked about and the
    /// pending discovery timer; all messaging goes through the shared McfManager.Current.
    /// </summary>
    public class McfDeviceAdvertiser : ISecondScreenDeviceAdvertiser
    {
        /// <summary>
        /// Pending timer that ends the discovery started for a check-package reply; null when none
        /// is pending.
        /// </summary>
        private ThreadPoolTimer discoveryTimer;

        public event TypedEventHandler<ISecondScreenDeviceAdvertiser, ConnectionRequestReceivedEventArgs> ConnectionRequestReceived;

        public static McfDeviceAdvertiser Create()
        {
            return new McfDeviceAdvertiser();
        }

        /// <summary>
        /// Id of the device awaiting a check-package reply. A request sets it, and a reply attempt
        /// resets it to empty, so a later DeviceFound for the same device sends nothing more.
        /// </summary>
        public string CurrentDeviceId { get; private set; }

        public string CheckPackage { get; private set; }

        public void Start()
        {
            Diagnostics.Log.Write();

            McfManager.Current.StartAdvertisement();

            // Removing each handler before adding it keeps a single subscription when Start is
            // called more than once.
            McfManager.Current.StartIntentReceived -= Current_StartIntentReceived;
            McfManager.Current.StartIntentReceived += Current_StartIntentReceived;
            McfManager.Current.CheckPackageRequestReceived -= Current_CheckPackageRequestReceived;
            McfManager.Current.CheckPackageRequestReceived += Current_CheckPackageRequestReceived;
        }

        public void Stop()
        {
            Diagnostics.Log.Write();

            McfManager.Current.StartIntentReceived -= Current_StartIntentReceived;
            McfManager.Current.CheckPackageRequestReceived -= Current_CheckPackageRequestReceived;

            McfManager.Current.StopAdvertisement();
        }

        private void Current_StartIntentReceived(object sender, StartIntentReceivedEventArgs e)
        {
            Diagnostics.Log.Write();

            if (e?.Device == null)
            {
                return;
            }

            if (e.Request == null)
            {
                return;
            }

            var extraData = e.Request.GetExtraData();
            if (extraData == null)
            {
                return;
            }

            // Only start intents whose extra data type is exactly "start" become connection
            // requests; any other type is dropped without notice.
            if (extraData.Type != "start")
            {
                return;
            }

            var device = new SecondScreenDevice(extraData.DeviceId, extraData.DeviceName, SecondScreenConnectionType.LocalPc);
            // The event carries the sender's MCF id separately from the id and name the sender put
            // in its extra data.
            var args = new ConnectionRequestReceivedEventArgs(e.Device.DeviceId, device);
            ConnectionRequestReceived?.Invoke(this, args);
        }

        private void Current_CheckPackageRequestReceived(object sender, CheckPackageRequestReceivedEventArgs e)
        {
            Diagnostics.Log.Write();

            if (e?.Device == null)
            {
                return;
            }

            if (e.Request == null)
            {
                return;
            }

            // Both values are stored before the branch because the immediate reply and the later
            // DeviceFound path both read them.
            CurrentDeviceId = e.Device.DeviceId;
            CheckPackage = e.Request.Package;

            if (McfManager.Current.FoundDevices.Any(x => x.DeviceId == CurrentDeviceId) == true)
            {
                SendCheckPackageResponse();
            }
            else
            {
                // the requesting device is not discovered yet, so discover it for a while before responding.
                StartDiscoveryTimer();
            }
        }

        private void Current_DeviceFound(object sender, McfDevice mcfDevice)
        {
            Diagnostics.Log.Write();

            if (mcfDevice == null)
            {
                return;
            }

            // Every device except the one awaiting a reply is ignored.
            if (mcfDevice.DeviceId != CurrentDeviceId)
            {
                return;
            }

            SendCheckPackageResponse();
        }

        /// <summary>
        /// async void: callers do not wait for the send, and any exception from the lookup, the
        /// version parsing or the send is caught and logged here.
        /// </summary>
        private async void SendCheckPackageResponse()
        {
            Diagnostics.Log.Write();

            try
            {
                if (string.IsNullOrEmpty(CurrentDeviceId))
                {
                    return;
                }

                var id = CurrentDeviceId;
                // Cleared before the lookup and send, so a DeviceFound arriving meanwhile for the
                // same device finds no match and cannot trigger a second reply.
                CurrentDeviceId = string.Empty;

                Diagnostics.Log.Write("CheckPackage = " + CheckPackage);
                var package = new PackageManager().FindPackagesForUser(string.Empty, CheckPackage).FirstOrDefault();
                if (package == null)
                {
                    Diagnostics.Log.Write("package not found.");

                    // When the package is not installed, no reply is sent and discovery stops, so
                    // the requester gets no answer.
                    McfManager.Current.StopDiscovery();
                    return;
                }

                var version = long.Parse(
                    package.Id.Version.Major.ToString() +
                    package.Id.Version.Minor.ToString("D4") +
                    package.Id.Version.Build.ToString("D4") +
                    package.Id.Version.Revision.ToString("D4")
                    );

                await McfManager.Current.SendSimpleMessage(id, new CheckPackageResponse(version));
            }
            catch (Exception e)
            {
                Diagnostics.Log.Write("Exception : " + e.Message);
            }
        }

        private void StartDiscoveryTimer()
        {
            Diagnostics.Log.Write();

            // An earlier timer is cancelled first so only one window is pending; a new request
            // restarts the 20 seconds from now.
            StopDiscoveryTimer();

            // The callback runs on a thread-pool thread after 20 seconds and stops discovery
            // whether or not the device was found.
            discoveryTimer = ThreadPoolTimer.CreateTimer(
                _ =>
                {
                    Diagnostics.Log.Write("Stop discovery...");

                    StopDiscovery();

                },
                TimeSpan.FromSeconds(20)
            );

            StartDiscovery();
        }

        private void StopDiscoveryTimer()
        {
            Diagnostics.Log.Write();

            if (discoveryTimer == null)
            {
                return;
            }

            // Cancelling stops a callback that has not yet run, so an old window cannot stop
            // discovery started by a newer one.
            discoveryTimer.Cancel();
            discoveryTimer = null;
        }

        private void StartDiscovery()
        {
            Diagnostics.Log.Write();

            // DeviceFound is subscribed only while this discovery runs; removing first avoids
            // doubled handlers across repeated requests.
            McfManager.Current.DeviceFound -= Current_DeviceFound;
            McfManager.Current.DeviceFound += Current_DeviceFound;

            McfManager.Current.StartDiscovery();
        }

        private void StopDiscovery()
        {
            Diagnostics.Log.Write();

            // Unsubscribing before stopping keeps late DeviceFound events away from
            // Current_DeviceFound.
            McfManager.Current.DeviceFound -= Current_DeviceFound;
            McfManager.Current.StopDiscovery();
        }
    }
}
