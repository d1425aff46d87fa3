/*
 * Lets the user pick a connected portable device and a file name, and builds a target path under
 * an "iSiDroid" folder on the device's first fixed drive. Init lists the devices by name and
 * preselects one when it is the only device. FullPath and CanOk are recomputed on every read, and
 * each read connects to the device to look up its drives. Ok asks before overwriting an existing
 * file and then closes the dialog with an Ok result.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using MediaDevices;
using CalroNia.Wpf.Extensions;

namespace iSiMAN5.ViewModels.Global.ExportImport
{
    internal class DeviceChooserViewModel : DialogViewModelBase
    {
        private ObservableCollection<MediaDevice> _devices;
        private MediaDevice _selectedDevice;
        private string _fileName = "iSiMan.db";

        public DeviceChooserViewModel()
        {
            Title = LocalizationHelper.GetLocalized("SelectDevicePath");
        }

        public ObservableCollection<MediaDevice> Devices
        {
            get => _devices;
            set
            {
                if (Equals(Devices, value))
                    return;
                _devices = value;
                OnPropertyChanged();
            }
        }

        public MediaDevice SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                if (Equals(_selectedDevice, value))
                    return;
                _selectedDevice = value;
                OnPropertyChanged(nameof(FullPath));
                OnPropertyChanged(nameof(CanOk));
                OnPropertyChanged();
            }
        }

        public string FileName
        {
            get => _fileName;
            set
            {
                if (string.Equals(_fileName, value))
                    return;
                _fileName = value;
                OnPropertyChanged(nameof(FullPath));
                OnPropertyChanged(nameof(CanOk));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Example: device "Phone", drive label "Internal", file "x.db" combine to
        /// "Phone\Internal\iSiDroid\x.db". The result is null when no device is selected, the
        /// device has no fixed drive, or the file name is blank.
        /// </summary>
        public string FullPath
        {
            get
            {
                string path = null;
                var internalDrive = GetInternalDrive(SelectedDevice);
                if (internalDrive != null && !string.IsNullOrWhiteSpace(FileName))
                    path = Path.Combine(SelectedDevice.FriendlyName, internalDrive.VolumeLabel, "iSiDroid", FileName);
                return path;
            }
        }

        public async void Ok()
        {
            if (CanOk)
            {
                // Removing the device name leaves the path relative to the device, for example
                // "\Internal\iSiDroid\x.db".
                string path = FullPath.Substring(SelectedDevice.FriendlyName.Length);
                SelectedDevice.Connect();
                if (SelectedDevice.FileExists(path))
                {
                    if ((await ShowConfirmDialog(LocalizationHelper.GetLocalized("Messages.Question"), LocalizationHelper.GetLocalized("Messages.FileExists"))).Type != DialogResultType.Yes)
                    {
                        SelectedDevice.Disconnect();
                        return;
                    }
                }

                SelectedDevice.Disconnect();
                Controller.CloseDialog(new DialogResult { Type = DialogResultType.Ok });
            }
        }

        /// <summary>
        /// Depends on FullPath, so each evaluation connects to the selected device.
        /// </summary>
        public bool CanOk => FullPath != null;

        public async void Init()
        {
            try
            {
                Devices = MediaDevice.GetDevices().OrderBy(x => x.FriendlyName).ToObservableCollection();
                
                if (Devices.Count == 1)
                    SelectedDevice = Devices.First();
            }
            catch (Exception exception)
            {
                Log.Error(exception);
                await ShowErrorDialog(exception.Message);
            }
        }

        /// <summary>
        /// Connects only long enough to list the drives, then takes the first fixed drive as the
        /// internal one; returns null when there is none.
        /// </summary>
        private MediaDriveInfo GetInternalDrive(MediaDevice device)
        {
            if (device == null)
                return null;
            device.Connect();
            var mediaDriveInfos = device.GetDrives();
            device.Disconnect();
            return mediaDriveInfos.Where(x => x.DriveType == DriveType.Fixed).FirstOrDefault();
        }
    }
}
