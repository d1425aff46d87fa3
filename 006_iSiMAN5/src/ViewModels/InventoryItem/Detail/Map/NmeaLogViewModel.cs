/*
 * Backs the NMEA log dialog. Start and Pause switch the GPS manager's message logging, Clear
 * empties its log, and Copy puts the log text on the clipboard. The view model holds no messages
 * of its own; it reads them from the GpsManager. It refreshes CanStart and CanPause whenever
 * logging is switched, whatever switched it.
 */
using iSiMAN5.App.Controls;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Controls.Map.Gps;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using System;
using System.ComponentModel;
using System.Windows;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Map
{
    /// <summary>
    /// Nmea Log view model
    /// </summary>
    internal class NmeaLogViewModel : DialogViewModelBase
    {
        /// <summary>
        /// New instance
        /// </summary>
        /// <param name="gpsManager"></param>
        public NmeaLogViewModel(GpsManager gpsManager)
        {
            Title = LocalizationHelper.GetLocalized("GpsNmeaLog");
            GpsManager = gpsManager;
            // Registers a weak handler for every property, so the GPS manager does not keep this
            // dialog alive after it closes. Only LogNmeaMessages is acted on.
            PropertyChangedEventManager.AddHandler(GpsManager, GpsManager_PropertyChanged, string.Empty);
        }

        /// <summary>
        /// Gps Manager reference
        /// </summary>
        public GpsManager GpsManager { get; }

        /// <summary>
        /// Start taking messages
        /// </summary>
        public async void Start()
        {
            try
            {
                // The guard makes a second Start a no-op while logging is already on.
                if (CanStart)
                {
                    GpsManager.LogNmeaMessages = true;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Start command is can execute
        /// </summary>
        public bool CanStart => GpsManager.LogNmeaMessages == false;

        /// <summary>
        /// Pause taking messages
        /// </summary>
        public async void Pause()
        {
            try
            {
                // Likewise, Pause does nothing when logging is already off.
                if (CanPause)
                {
                    GpsManager.LogNmeaMessages = false;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Pause command is can execute
        /// </summary>
        public bool CanPause => GpsManager.LogNmeaMessages == true;

        /// <summary>
        /// Clear all messages
        /// </summary>
        public async void Clear()
        {
            try
            {
                GpsManager.ClearNmeaMessages();
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Copy nmea messages to clipboard
        /// </summary>
        public async void Copy()
        {
            try
            {
                // Cleared first, so if setting the text fails, the clipboard is left empty and the
                // error is shown.
                Clipboard.Clear();
                Clipboard.SetText(GpsManager.NmeaMessages);
            }
            catch (Exception e)
            {
                Log.Error(e);
                await ShowErrorDialog(e.Message);
            }
        }

        private void GpsManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The Start and Pause buttons both depend on this one flag, so both are refreshed
            // together.
            if (e.PropertyName == nameof(GpsManager.LogNmeaMessages))
            {
                OnPropertyChanged(nameof(CanStart));
                OnPropertyChanged(nameof(CanPause));
            }
        }
    }
}
