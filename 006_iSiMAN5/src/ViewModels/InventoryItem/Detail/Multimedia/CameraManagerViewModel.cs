/*
 * Runs a Windows Runtime MediaCapture session behind a WPF dialog: it lists cameras and
 * microphones, initializes capture on the chosen pair, picks matching photo and preview
 * resolutions, and shows the preview in the view's hosted CaptureElement. A private state value
 * gates which actions the view may trigger, and every state change re-raises the derived *Allowed
 * properties. A photo or video is written into a folder from Io.CreateTempFolder and shown in a
 * preview dialog; on acceptance the preview stops, CapturedFile is set and the window closes.
 * Changing either selected device stops the preview, saves both device ids to settings and
 * rebuilds the capture. StartPreview only has an effect once the view exists, because Init needs
 * its CaptureElement.
 */
using iSiMAN5.App;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Exceptions;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.Views.InventoryItem.Detail.Multimedia;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Windows.Devices.Enumeration;
using Windows.Foundation.Metadata;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Controls;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Multimedia
{
    internal class CameraManagerViewModel : WindowViewModelBase
    {
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread every 1000 ms, so the handler
        /// marshals to the UI thread; the timer only refreshes the display, while the elapsed time
        /// itself comes from the stopwatch.
        /// </summary>
        private readonly Timer _recordingTimer = new Timer(1000) { };
        private readonly Stopwatch _recordingStopwatch = new Stopwatch();
        /// <summary>
        /// True once Init has initialized capture for the current device pair; ApplyConfiguration
        /// clears it so the next Init rebuilds MediaCapture.
        /// </summary>
        private bool _inited;
        /// <summary>
        /// Set while Init runs so the device assignments made by SetDevices do not fire the
        /// selection handler and re-enter ApplyConfiguration.
        /// </summary>
        private bool _initializing;
        /// <summary>
        /// Holds the recorded video in memory between StartVideo and StopVideo; StopVideo disposes
        /// it and sets it back to null.
        /// </summary>
        private IRandomAccessStream _videoStream;
        private MediaCapture _mediaCapture;
        private string _capturedFile;
        private List<DeviceInformation> _videoDevices;
        private DeviceInformation _selectedVideoDevice;
        private List<DeviceInformation> _audioDevices;
        private DeviceInformation _selectedAudioDevice;
        private string _recordingTime;
        /// <summary>
        /// Starts at Initializing (0), so only configuration is allowed until a preview has
        /// started.
        /// </summary>
        private States _state;

        public CameraManagerViewModel()
        {
            // Throws when the XAML Islands host or the MediaCapture runtime type is unavailable,
            // so creating the dialog fails before anything is shown.
            if (!Program.IsWindowsXamlHostAvailable || !ApiInformation.IsTypePresent("Windows.Media.Capture.MediaCapture"))
            {
                throw new ISiManException(LocalizationHelper.GetLocalized("Messages.CameraApiMissing"));
            }

            Title = LocalizationHelper.GetLocalized("CameraManager");

            // Only user-driven selection changes reach ApplyConfiguration; changes made during
            // Init are ignored through _initializing. The handler runs as async void, so a failure
            // to stop or start the preview is caught and shown here.
            PropertyChanged += async (o, e) =>
            {
                if (_initializing)
                {
                    return;
                }

                switch (e.PropertyName)
                {
                    case nameof(SelectedAudioDevice):
                    case nameof(SelectedVideoDevice):
                        try
                        {
                            await ApplyConfiguration();
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                            await ShowErrorDialog(ex.Message);
                        }
                        break;
                }
            };

            _recordingTimer.Elapsed += (o, e) =>
            {
                Caliburn.Micro.Execute.OnUIThread(() => { UpdateRecordingTime(); });
            };
        }

        public string CapturedFile
        {
            get { return _capturedFile; }
            private set
            {
                if (string.Equals(_capturedFile, value, StringComparison.Ordinal))
                {
                    return;
                }

                _capturedFile = value;
                OnPropertyChanged();
            }
        }

        public List<DeviceInformation> VideoDevices
        {
            get { return _videoDevices; }
            private set
            {
                // List equality here is by reference, so each new list built by SetDevices raises
                // the change notification.
                if (Equals(VideoDevices, value))
                {
                    return;
                }

                _videoDevices = value;
                OnPropertyChanged();
            }
        }

        public DeviceInformation SelectedVideoDevice
        {
            get { return _selectedVideoDevice; }
            set
            {
                if (Equals(_selectedVideoDevice, value))
                {
                    return;
                }

                _selectedVideoDevice = value;
                OnPropertyChanged();
            }
        }

        public List<DeviceInformation> AudioDevices
        {
            get { return _audioDevices; }
            private set
            {
                if (Equals(AudioDevices, value))
                {
                    return;
                }

                _audioDevices = value;
                OnPropertyChanged();
            }
        }

        public DeviceInformation SelectedAudioDevice
        {
            get { return _selectedAudioDevice; }
            set
            {
                if (Equals(_selectedAudioDevice, value))
                {
                    return;
                }

                _selectedAudioDevice = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// These flags have no backing fields; the State setter raises their notifications whenever
        /// the state changes.
        /// </summary>
        public bool PhotoAllowed => State == States.Ready;

        public bool StartVideoAllowed => State == States.Ready;

        public bool StopVideoAllowed => State == States.RecordingVideo;

        /// <summary>
        /// Also true while Initializing, so another device can be chosen when no preview is
        /// running.
        /// </summary>
        public bool ConfigurationAllowed => State == States.Ready || State == States.Initializing;

        public string RecordingTime
        {
            get { return _recordingTime; }
            private set
            {
                if (string.Equals(_recordingTime, value, StringComparison.Ordinal))
                {
                    return;
                }

                _recordingTime = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null until a window is attached; Init then sees a null CaptureElement and does nothing.
        /// </summary>
        private CameraManagerView View => _window as CameraManagerView;

        private CaptureElement CaptureElement => View?.CaptureElement;

        private States State
        {
            get { return _state; }
            set
            {
                if (_state == value)
                {
                    return;
                }

                _state = value;
                OnPropertyChanged(nameof(PhotoAllowed));
                OnPropertyChanged(nameof(StartVideoAllowed));
                OnPropertyChanged(nameof(StopVideoAllowed));
                OnPropertyChanged(nameof(ConfigurationAllowed));
                OnPropertyChanged(nameof(State));
            }
        }

        /// <summary>
        /// Releases the capture object and any recording stream that is still held.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                _recordingTimer.Stop();
                _recordingTimer.Dispose();
                _mediaCapture?.Dispose();
                if (_videoStream != null)
                {
                    _videoStream.Dispose();
                    _videoStream = null;
                }
            }
        }

        /// <summary>
        /// Runs as async void, so every failure must be caught inside; the state goes Ready, then
        /// PhotoShooting, then back to Ready unless the preview is accepted and the window closes.
        /// </summary>
        public async void TakePhoto()
        {
            try
            {
                if (PhotoAllowed)
                {
                    State = States.PhotoShooting;

                    var now = DateTime.Now;
                    // The time is written with hyphens instead of colons, since colons are not
                    // allowed in Windows file names.
                    var fileName = $"{now.ToString("yyyy-MM-dd HH-mm-ss")}.jpg";
                    var rootFolder = Io.CreateTempFolder(Program.TempDir);
                    var photoFile = Path.Combine(rootFolder, fileName);

                    using (var stream = new InMemoryRandomAccessStream())
                    {
                        await _mediaCapture.CapturePhotoToStreamAsync(ImageEncodingProperties.CreateJpeg(), stream);
                        using (var dataStream = stream.AsStream())
                        {
                            dataStream.Save(photoFile);
                            if (File.Exists(photoFile))
                            {
                                var rotation = System.Windows.Media.Imaging.Rotation.Rotate0;
                                // A setting of 1 selects 270 degrees and 2 selects 90 degrees; any
                                // other value keeps 0. The rotation goes only to the preview view
                                // model, and this method writes the JPEG bytes unchanged.
                                if (Program.Settings.CameraPhotoRotation == 1)
                                {
                                    rotation = System.Windows.Media.Imaging.Rotation.Rotate270;
                                }
                                else if (Program.Settings.CameraPhotoRotation == 2)
                                {
                                    rotation = System.Windows.Media.Imaging.Rotation.Rotate90;
                                }

                                using (var preview = new CapturePreviewViewModel(photoFile, rotation))
                                {
                                    var dialogResult = await ShowDialog(preview);
                                    if (dialogResult.Type == DialogResultType.Ok)
                                    {
                                        // The preview is stopped before closing, and the result is
                                        // taken from preview.FilePath rather than photoFile, so
                                        // the path the preview reports is the one handed back.
                                        await StopPreview();
                                        CapturedFile = preview.FilePath;
                                        Close();
                                        return;
                                    }
                                }
                            }

                            // Reached when the file was not written or the preview was not
                            // accepted, so the user can take another photo.
                            State = States.Ready;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        public async void StartVideo()
        {
            try
            {
                if (StartVideoAllowed)
                {
                    RecordingTime = "00:00:00";
                    State = States.RecordingVideo;
                    // WMV at the HD720p preset, with the bitrate set to 2,000,000 bits per second
                    // (2 Mbit/s).
                    var encodingProfile = MediaEncodingProfile.CreateWmv(VideoEncodingQuality.HD720p);
                    encodingProfile.Video.Bitrate = 2000000;
                    _videoStream = new InMemoryRandomAccessStream();
                    // The stopwatch starts before recording does, so the shown time includes the
                    // startup delay; the display timer starts only after recording has begun.
                    _recordingStopwatch.Start();
                    await _mediaCapture.StartRecordToStreamAsync(encodingProfile, _videoStream);
                    _recordingTimer.Start();
                }
            }
            catch (Exception ex)
            {
                _recordingTimer.Stop();
                _recordingStopwatch.Reset();
                _videoStream?.Dispose();
                _videoStream = null;
                State = States.Ready;
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        public async void StopVideo()
        {
            try
            {
                if (StopVideoAllowed && _videoStream != null)
                {
                    // Reset stops the stopwatch and sets it to zero; RecordingTime keeps its last
                    // shown value until StartVideo sets it back to "00:00:00".
                    _recordingStopwatch.Reset();
                    _recordingTimer.Stop();
                    // Recording is stopped before the stream is read, so the saved file holds a
                    // finished recording.
                    await _mediaCapture.StopRecordAsync();
                    var now = DateTime.Now;
                    var fileName = $"{now.ToString("yyyy-MM-dd HH-mm-ss")}.wmv";
                    var rootFolder = Io.CreateTempFolder(Program.TempDir);
                    var videoFile = Path.Combine(rootFolder, fileName);
                    using (var rafStream = _videoStream.AsStream())
                    {
                        rafStream.Save(videoFile);
                        _videoStream.Dispose();
                        _videoStream = null;

                        if (File.Exists(videoFile))
                        {
                            using (var preview = new CapturePreviewViewModel(videoFile, System.Windows.Media.Imaging.Rotation.Rotate0))
                            {
                                var dialogResult = await ShowDialog(preview);
                                if (dialogResult.Type == DialogResultType.Ok)
                                {
                                    await StopPreview();
                                    CapturedFile = preview.FilePath;
                                    Close();
                                    return;
                                }
                            }
                        }

                        State = States.Ready;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Preview starts only when Init succeeded; if Init failed, its error has already been
        /// shown and the state stays Initializing.
        /// </summary>
        public async Task StartPreview()
        {
            await Init();

            if (_inited)
            {
                await _mediaCapture.StartPreviewAsync();
                State = States.Ready;
            }
        }

        /// <summary>
        /// The state tells whether a preview is running: Initializing means it is stopped, so a
        /// second call does nothing and leaves configuration allowed.
        /// </summary>
        public async Task StopPreview()
        {
            if (State != States.Initializing)
            {
                await _mediaCapture.StopPreviewAsync();
                State = States.Initializing;
            }
        }

        private async Task Init()
        {
            try
            {
                if (!_inited && CaptureElement != null)
                {
                    _initializing = true;

                    // On rebuild the element's source is detached before the old capture is
                    // disposed, so the element does not keep a reference to it.
                    if (_mediaCapture != null)
                    {
                        CaptureElement.Source = null;
                        _mediaCapture.Dispose();
                    }

                    _mediaCapture = new MediaCapture();
                    await SetDevices();

                    // Capture is initialized only when both a camera and a microphone were
                    // selected; otherwise _inited stays false and no preview is started.
                    if (SelectedVideoDevice != null && SelectedAudioDevice != null)
                    {
                        await _mediaCapture.InitializeAsync(
                            new MediaCaptureInitializationSettings()
                            {
                                VideoDeviceId = SelectedVideoDevice.Id,
                                AudioDeviceId = SelectedAudioDevice.Id,
                            }
                        );

                        var resolutions = _mediaCapture.VideoDeviceController.GetAvailableMediaStreamProperties(MediaStreamType.Photo)
                            .OfType<VideoEncodingProperties>()
                            .ToList();

                        if (resolutions.Count > 0)
                        {
                            // Sorts by aspect ratio rounded to two decimals, widest first, then by
                            // pixel count. Example: 1920x1080 (1.78), 1280x720 (1.78) and
                            // 2592x1944 (1.33) give 1920x1080, even though 2592x1944 has more
                            // pixels.
                            var encoding = resolutions
                                .OrderByDescending(x => Math.Round((decimal)x.Width / x.Height, 2))
                                .ThenByDescending(x => x.Height * x.Width)
                                .FirstOrDefault();
                            if (encoding != null)
                            {
                                await _mediaCapture.VideoDeviceController.SetMediaStreamPropertiesAsync(MediaStreamType.Photo, encoding);
                                // The preview is matched to the photo format so the preview frame
                                // shows the same area as the saved photo.
                                await SetMatchingPreviewProperty(encoding);
                            }
                        }
                    }

                    CaptureElement.Source = _mediaCapture;
                    _inited = SelectedVideoDevice != null && SelectedAudioDevice != null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
            finally
            {
                _initializing = false;
            }
        }

        private async Task SetMatchingPreviewProperty(VideoEncodingProperties videoEncoding)
        {
            var aspectRatio = ((decimal)videoEncoding.Width / videoEncoding.Height);

            // Keeps preview formats whose ratio is within 0.015 of the photo's and takes the
            // largest. Example: for 1920x1080 (1.7778), 854x480 (1.7792, difference 0.0014)
            // qualifies and 640x480 (1.3333) does not; with no match the preview format is left
            // unchanged.
            var resolution = _mediaCapture.VideoDeviceController.GetAvailableMediaStreamProperties(MediaStreamType.VideoPreview)
                .OfType<VideoEncodingProperties>()
                .Where(x => Math.Abs((decimal)x.Width / x.Height - aspectRatio) <= 0.015m)
                .ToList()
                .OrderByDescending(x => x.Height * x.Width)
                .FirstOrDefault();

            if (resolution != null)
            {
                await _mediaCapture.VideoDeviceController.SetMediaStreamPropertiesAsync(MediaStreamType.VideoPreview, resolution);
            }
        }

        /// <summary>
        /// The saved ids let SetDevices select the same devices next time, and clearing _inited
        /// makes StartPreview rebuild the capture for the new pair.
        /// </summary>
        private async Task ApplyConfiguration()
        {
            await StopPreview();
            if (SelectedAudioDevice != null)
            {
                Program.Settings.LastAudioDevice = SelectedAudioDevice.Id;
            }
            if (SelectedVideoDevice != null)
            {
                Program.Settings.LastVideoDevice = SelectedVideoDevice.Id;
            }
            _inited = false;
            await StartPreview();
        }

        private void UpdateRecordingTime()
        {
            // The colons are escaped because TimeSpan custom formats need them quoted; 75 seconds
            // shows as "00:01:15".
            RecordingTime = _recordingStopwatch.Elapsed.ToString(@"hh\:mm\:ss");
        }

        /// <summary>
        /// Both lists are sorted by name. A camera is chosen by saved id, then the first on the
        /// back panel, then the first in the list; a microphone by saved id, then the first in the
        /// list. An empty list leaves the selection null, which makes Init skip initialization.
        /// </summary>
        private async Task SetDevices()
        {
            var lastVideoDeviceId = Program.Settings.LastVideoDevice;
            var lastAudioDeviceId = Program.Settings.LastAudioDevice;

            var videoDeviceCollection = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
            VideoDevices = videoDeviceCollection.OrderBy(x => x.Name).ToList();
            var audioDeviceCollection = await DeviceInformation.FindAllAsync(DeviceClass.AudioCapture);
            AudioDevices = audioDeviceCollection.OrderBy(x => x.Name).ToList();

            var videoDevice = VideoDevices.FirstOrDefault(x => x.Id == lastVideoDeviceId);
            if (videoDevice != null)
            {
                SelectedVideoDevice = videoDevice;
            }
            else
            {
                videoDevice = VideoDevices.FirstOrDefault(x => x.EnclosureLocation != null && x.EnclosureLocation.Panel == Windows.Devices.Enumeration.Panel.Back);
                SelectedVideoDevice = videoDevice != null ? videoDevice : VideoDevices.FirstOrDefault();
            }

            var audioDevice = AudioDevices.FirstOrDefault(x => x.Id == lastAudioDeviceId);
            if (audioDevice != null)
            {
                SelectedAudioDevice = audioDevice;
            }
            else
            {
                SelectedAudioDevice = AudioDevices.FirstOrDefault();
            }
        }

        /// <summary>
        /// Initializing also means the preview is stopped. PhotoShooting and RecordingVideo block
        /// the other capture actions and any device change.
        /// </summary>
        private enum States
        {
            Initializing = 0,
            Ready = 1,
            PhotoShooting = 2,
            RecordingVideo = 3,
        }
    }
}
