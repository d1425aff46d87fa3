/*
 * Records audio from a chosen capture device into an in-memory MP3 stream and, once the user
 * accepts a preview, exposes the saved file path and closes the dialog with Ok. Init lists the
 * devices, picks the one stored in settings or else the first by name, and starts an audio-only
 * MediaCapture on it. Changing SelectedAudioDevice after that tears the capture down, stores the
 * choice and runs Init again. A private state of Initializing, Ready or Recording decides which
 * commands are enabled. A one-second timer copies the stopwatch time to RecordingTime on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using iSiMAN5.App;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Extensions;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using CalroNia.Wpf.Extensions;
using CalroNia.Wpf.Tools;
using Timer = System.Timers.Timer;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Multimedia
{
    internal class AudioManagerViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Raises Elapsed on a thread-pool thread every 1000 ms, so the constructor's handler
        /// marshals the update to the UI thread.
        /// </summary>
        private readonly Timer _recordingTimer = new Timer(1000);
        /// <summary>
        /// The timer only samples this stopwatch, so the display shows whole seconds; 2.7 s shows
        /// as 00:00:02.
        /// </summary>
        private readonly Stopwatch _recordingStopwatch = new Stopwatch();
        /// <summary>
        /// Set only after MediaCapture initializes. It stops Init from running twice.
        /// </summary>
        private bool _inited;
        /// <summary>
        /// True while SetDevices runs inside Init; it mutes the device-change handler while
        /// SetDevices assigns the selection.
        /// </summary>
        private bool _settingDevices;
        /// <summary>
        /// Holds the MP3 data from StartRecording until StopRecording saves it; Dispose releases it
        /// if still held.
        /// </summary>
        private Windows.Storage.Streams.IRandomAccessStream _audioStream;
        private Windows.Media.Capture.MediaCapture _mediaCapture;
        private string _capturedFile;
        private List<Windows.Devices.Enumeration.DeviceInformation> _audioDevices;
        private Windows.Devices.Enumeration.DeviceInformation _selectedAudioDevice;
        private string _recordingTime = "00:00:00";
        /// <summary>
        /// Starts as Initializing, the enum's first value, so only configuration is allowed until
        /// Init succeeds.
        /// </summary>
        private States _state;

        public AudioManagerViewModel()
        {
            Title = LocalizationHelper.GetLocalized("AudioManager", true);

            _recordingTimer.Elapsed += (o, e) =>
            {
                Caliburn.Micro.Execute.OnUIThread(() => { UpdateRecordingTime(); });
            };

            // While SetDevices runs, _settingDevices is true, so the selection it makes does not
            // rebuild the capture Init is about to build.
            PropertyChanged += async (o, e) =>
            {
                if (!_settingDevices && e.PropertyName == nameof(SelectedAudioDevice))
                {
                    await ApplyConfiguration();
                }
            };
        }

        public string CapturedFile
        {
            get => _capturedFile;
            private set
            {
                if (string.Equals(_capturedFile, value, StringComparison.Ordinal))
                    return;
                _capturedFile = value;
                OnPropertyChanged(nameof(CapturedFile));
            }
        }

        public List<Windows.Devices.Enumeration.DeviceInformation> AudioDevices
        {
            get => _audioDevices;
            private set
            {
                if (Equals(AudioDevices, value))
                    return;
                _audioDevices = value;
                OnPropertyChanged(nameof(AudioDevices));
            }
        }

        public Windows.Devices.Enumeration.DeviceInformation SelectedAudioDevice
        {
            get => _selectedAudioDevice;
            set
            {
                if (Equals(_selectedAudioDevice, value))
                    return;
                _selectedAudioDevice = value;
                OnPropertyChanged(nameof(SelectedAudioDevice));
            }
        }

        /// <summary>
        /// These flags come from State; the State setter raises their change notifications so that
        /// bound commands refresh.
        /// </summary>
        public bool StartRecordingAllowed => State == States.Ready;
        public bool StopRecordingAllowed => State == States.Recording;
        public bool ConfigurationAllowed => State == States.Ready || State == States.Initializing;

        public string RecordingTime
        {
            get => _recordingTime;
            private set
            {
                if (string.Equals(_recordingTime, value, StringComparison.Ordinal))
                    return;
                _recordingTime = value;
                OnPropertyChanged(nameof(RecordingTime));
            }
        }

        private States State
        {
            get => _state;
            set
            {
                if (_state == value)
                    return;
                _state = value;
                OnPropertyChanged(nameof(StartRecordingAllowed));
                OnPropertyChanged(nameof(StopRecordingAllowed));
                OnPropertyChanged(nameof(ConfigurationAllowed));
                OnPropertyChanged(nameof(State));
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                _recordingTimer.Stop();
                _recordingTimer.Dispose();
                _mediaCapture.Dispose();

                if (_audioStream != null)
                {
                    _audioStream.Dispose();
                    _audioStream = null;
                }
            }
        }

        public async Task Init()
        {
            try
            {
                // Once initialized, later calls do nothing; ApplyConfiguration clears the flag to
                // force a rebuild.
                if (!_inited)
                {
                    _mediaCapture?.Dispose();
                    _mediaCapture = new Windows.Media.Capture.MediaCapture();
                    _settingDevices = true;
                    try
                    {
                        await SetDevices();
                    }
                    finally
                    {
                        _settingDevices = false;
                    }

                    // With no capture device, Init returns here with State still Initializing and
                    // _inited false, so recording stays disabled.
                    if (SelectedAudioDevice == null)
                        return;

                    var captureInitSettings = new Windows.Media.Capture.MediaCaptureInitializationSettings
                    {
                        StreamingCaptureMode = Windows.Media.Capture.StreamingCaptureMode.Audio,
                        AudioDeviceId = SelectedAudioDevice.Id
                    };
                    await _mediaCapture.InitializeAsync(captureInitSettings);

                    _inited = true;
                    State = States.Ready;
                }
            }
            catch (Exception ex)
            {
                // On failure the error is logged and shown; _inited and State stay as they were.
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        public async void StartRecording()
        {
            try
            {
                if (!StartRecordingAllowed)
                    return;

                RecordingTime = "00:00:00";
                // State changes before any await, so a second click finds StartRecordingAllowed
                // false and returns.
                State = States.Recording;

                var encodingProfile = Windows.Media.MediaProperties.MediaEncodingProfile.CreateMp3(Windows.Media.MediaProperties.AudioEncodingQuality.Medium);

                _audioStream = new Windows.Storage.Streams.InMemoryRandomAccessStream();

                // The stopwatch starts before the await, so the shown time includes how long the
                // recording takes to start.
                _recordingStopwatch.Start();

                await _mediaCapture.StartRecordToStreamAsync(encodingProfile, _audioStream);

                _recordingTimer.Start();
            }
            catch (Exception ex)
            {
                _recordingTimer.Stop();
                _recordingStopwatch.Reset();
                _audioStream?.Dispose();
                _audioStream = null;
                State = States.Ready;
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        public async void StopRecording()
        {
            try
            {
                // Runs only while Recording and with a stream to save.
                if (!StopRecordingAllowed || _audioStream == null)
                    return;

                // Reset stops the stopwatch and zeroes it; RecordingTime keeps the last value
                // shown.
                _recordingStopwatch.Reset();
                _recordingTimer.Stop();

                await _mediaCapture.StopRecordAsync();

                var now = DateTime.Now;
                // The name is the local time to the second, using hyphens in the time part because
                // Windows file names cannot contain colons.
                var fileName = $"{now:yyyy-MM-dd HH-mm-ss}.mp3";
                var filePath = Path.Combine(Io.CreateTempFolder(Program.TempDir), fileName);

                using (var stream = _audioStream.AsStream())
                {
                    // The data is written to disk before the stream is released and the field is
                    // cleared.
                    stream.Save(filePath);

                    _audioStream.Dispose();
                    _audioStream = null;

                    // The preview is shown only if the save produced a file; otherwise the state
                    // returns to Ready below.
                    if (File.Exists(filePath))
                    {
                        using (var captureViewModel = new CapturePreviewViewModel(filePath, System.Windows.Media.Imaging.Rotation.Rotate0))
                        {
                            if ((await ShowDialog(captureViewModel)).Type == DialogResultType.Ok)
                            {
                                // The path is read from the preview view model, not from filePath.
                                CapturedFile = captureViewModel.FilePath;

                                Controller.CloseDialog(new DialogResult
                                {
                                    Type = DialogResultType.Ok
                                });
                            }
                            else
                            {
                                // If the preview is rejected, the recording is dropped and the
                                // dialog stays open for a new take.
                                RecordingTime = "00:00:00";
                                State = States.Ready;
                            }
                        }
                    }

                    // Ready is also set after acceptance, after the dialog close has been
                    // requested.
                    State = States.Ready;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                await ShowErrorDialog(ex.Message);
            }
        }

        private async Task ApplyConfiguration()
        {
            // Initializing disables Start and Stop but keeps configuration enabled while the
            // capture is rebuilt.
            State = States.Initializing;

            _mediaCapture.Dispose();

            if (SelectedAudioDevice != null)
            {
                // Stored so that SetDevices selects this device the next time the dialog opens.
                Program.Settings.LastAudioDevice = SelectedAudioDevice.Id;
            }

            _inited = false;

            await Init();
        }

        private async Task SetDevices()
        {
            var lastAudioDeviceId = Program.Settings.LastAudioDevice;

            var audioDevices = await Windows.Devices.Enumeration.DeviceInformation.FindAllAsync(Windows.Devices.Enumeration.DeviceClass.AudioCapture);

            // Sorted by name, which makes the fallback the first device in alphabetical order.
            AudioDevices = audioDevices.OrderBy(x => x.Name).ToList();

            // Matches by Id, the value ApplyConfiguration stores.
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

        private void UpdateRecordingTime()
        {
            // The hh format shows only the hours component, so a recording of 25 hours would show
            // 01:00:00.
            RecordingTime = _recordingStopwatch.Elapsed.ToString(@"hh\:mm\:ss");
        }

        private enum States
        {
            Initializing,

            Ready,

            Recording,
        }
    }
}
