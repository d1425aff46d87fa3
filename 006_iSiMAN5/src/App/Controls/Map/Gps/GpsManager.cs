/*
 * Keeps the current position fix for the map, read either from the Windows location watcher or
 * from NMEA sentences on a serial port, with Program.Settings.MapGpsExternal choosing which one.
 * Setting IsEnabled starts or tears down that source, and its event handlers copy each reading
 * into nullable position properties that raise change notifications and then LocationChanged.
 * Status goes to Initializing on start, to On once both coordinates are known, and back to
 * Initializing when the source reports no fix. Every handler re-checks IsEnabled and the source
 * setting, so events from a source that is stopping or not selected are ignored.
 */
using System;
using System.Device.Location;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using iSiMAN5.App.Enums;
using iSiMAN5.App.Localization;
using iSiMAN5.App.Model.Base;
using iSiMAN5.ViewModels.Interfaces;
using iSiMAN5.ViewModels.InventoryItem.Detail.Map;
using log4net;
using NmeaParser;
using NmeaParser.Messages;
using CalroNia.Wpf.Extensions;
using Zda = NmeaParser.Messages.Zda;

namespace iSiMAN5.App.Controls.Map.Gps
{
    internal class GpsManager : NotifyPropertyChangedBase, IChild<MapViewModel>, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Collects every received sentence while LogNmeaMessages is on; NmeaMessages is refreshed
        /// from it after each append, and ClearNmeaMessages resets both.
        /// </summary>
        private readonly StringBuilder _nmeaLog = new StringBuilder();

        /// <summary>
        /// The port and the NMEA device reading from it exist only while an external receiver runs;
        /// StopReceivingData disposes both and sets them to null.
        /// </summary>
        private System.IO.Ports.SerialPort _externalPort;
        private NmeaDevice _externalDevice;

        #region Public Properties

        private bool _isEnabled;

        /// <summary>
        /// Start or Stop runs only when the value actually changes, but the change notifications
        /// are raised on every set.
        /// </summary>
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (value != _isEnabled)
                {
                    if (value)
                    {
                        Start();
                    }
                    else
                    {
                        Stop();
                    }
                }
                OnPropertyChanged(nameof(GeoCoordinateWatcher)); OnPropertyChanged();
            }
        }

        private GpsStatus _status;

        /// <summary>
        /// Set only from inside this class: Start and Restart set Initializing, Stop sets Off,
        /// OnLocationChanged sets On, and the handlers drop back to Initializing when the fix is
        /// lost.
        /// </summary>
        public GpsStatus Status
        {
            get => _status;
            private set
            {
                if (_status == value)
                {
                    return;
                }

                _status = value;
                OnPropertyChanged(nameof(StatusText)); OnPropertyChanged(nameof(GeoCoordinateWatcher)); OnPropertyChanged();
            }
        }

        public string StatusText
        {
            get
            {
                switch (Status)
                {
                    case GpsStatus.Initializing:
                        return LocalizationHelper.GetLocalized("GpsInitializing");
                    case GpsStatus.On:
                        return LocalizationHelper.GetLocalized("GpsOn");
                    default:
                        return LocalizationHelper.GetLocalized("GpsOff");
                }
            }
        }

        /// <summary>
        /// True only when both coordinates are present; OnLocationChanged uses it to promote
        /// Initializing to On.
        /// </summary>
        public bool HasLocation
        {
            get => Latitude.HasValue && Longitude.HasValue;
        }

        private double? _latitude;

        public double? Latitude
        {
            get => _latitude;
            private set
            {
                // The static Equals treats two empty nullables as equal, so clearing a value that
                // is already null raises no notification.
                if (Equals(Latitude, value))
                {
                    return;
                }

                _latitude = value;
                // HasLocation is derived from both coordinates, so it is notified together with
                // each of them.
                OnPropertyChanged(nameof(HasLocation)); OnPropertyChanged(nameof(GeoCoordinateWatcher)); OnPropertyChanged();
            }
        }

        private double? _longitude;

        public double? Longitude
        {
            get => _longitude;
            private set
            {
                if (Equals(Longitude, value))
                {
                    return;
                }

                _longitude = value;
                OnPropertyChanged(nameof(HasLocation)); OnPropertyChanged(nameof(GeoCoordinateWatcher)); OnPropertyChanged();
            }
        }

        private double? _accuracy;

        public double? Accuracy
        {
            get => _accuracy;
            private set
            {
                if (Equals(Accuracy, value))
                {
                    return;
                }

                _accuracy = value;
                OnPropertyChanged();
            }
        }

        private double? _speed;

        public double? Speed
        {
            get => _speed;
            private set
            {
                if (Equals(Speed, value))
                {
                    return;
                }

                _speed = value;
                OnPropertyChanged();
            }
        }

        private double? _altitude;

        public double? Altitude
        {
            get => _altitude;
            private set
            {
                if (Equals(Altitude, value))
                {
                    return;
                }

                _altitude = value;
                OnPropertyChanged();
            }
        }

        private double? _course;

        public double? Course
        {
            get => _course;
            private set
            {
                if (Equals(Course, value))
                {
                    return;
                }

                _course = value;
                OnPropertyChanged();
            }
        }

        private DateTime? _timestamp;

        public DateTime? Timestamp
        {
            get => _timestamp;
            private set
            {
                if (Equals(Timestamp, value))
                {
                    return;
                }

                _timestamp = value;
                OnPropertyChanged();
            }
        }

        private int? _numberOfSatellites;

        public int? NumberOfSatellites
        {
            get => _numberOfSatellites;
            private set
            {
                if (Equals(NumberOfSatellites, value))
                {
                    return;
                }

                _numberOfSatellites = value;
                OnPropertyChanged();
            }
        }

        private bool _logNmeaMessages;

        public bool LogNmeaMessages
        {
            get => _logNmeaMessages;
            set
            {
                if (_logNmeaMessages == value)
                {
                    return;
                }

                _logNmeaMessages = value;
                OnPropertyChanged();
            }
        }

        private string _nmeaMessages;

        public string NmeaMessages
        {
            get => _nmeaMessages;
            private set
            {
                if (string.Equals(_nmeaMessages, value, StringComparison.Ordinal))
                {
                    return;
                }

                _nmeaMessages = value;
                OnPropertyChanged();
            }
        }

        private GeoCoordinateWatcher _geoCoordinateWatcher;

        /// <summary>
        /// Built lazily with high accuracy and subscribed on first read; once StopReceivingData
        /// sets the field to null, the next read creates and subscribes a new watcher.
        /// </summary>
        public GeoCoordinateWatcher GeoCoordinateWatcher
        {
            get
            {
                if (_geoCoordinateWatcher == null)
                {
                    _geoCoordinateWatcher = new GeoCoordinateWatcher(GeoPositionAccuracy.High);
                    _geoCoordinateWatcher.PositionChanged += GeoCoordinateWatcher_PositionChanged;
                    _geoCoordinateWatcher.StatusChanged += GeoCoordinateWatcher_StatusChanged;
                }
                return _geoCoordinateWatcher;
            }
        }

        private MapViewModel _parent;

        public MapViewModel Parent
        {
            get => _parent;
            private set
            {
                if (Equals(_parent, value))
                {
                    return;
                }

                _parent = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Public Events

        public event EventHandler LocationChanged;

        /// <summary>
        /// The first change that brings a full coordinate pair while Initializing switches Status
        /// to On; the event is raised with a null sender on every call, clears included.
        /// </summary>
        private void OnLocationChanged()
        {
            if (HasLocation && Status == GpsStatus.Initializing)
            {
                Status = GpsStatus.On;
            }
            LocationChanged?.Invoke(null, new EventArgs());
        }

        #endregion

        #region Constructors, Destructors

        public GpsManager(MapViewModel parent)
        {
            Parent = parent;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The field is set directly, before the source starts, so handlers that check IsEnabled
        /// accept data at once; old readings are cleared before new ones can arrive.
        /// </summary>
        private void Start()
        {
            _isEnabled = true;
            Status = GpsStatus.Initializing;
            ClearLocationData();
            StartReceivingData();
        }

        /// <summary>
        /// Marks the manager disabled first, so events that arrive during teardown are dropped by
        /// the handlers' IsEnabled checks.
        /// </summary>
        private void Stop()
        {
            _isEnabled = false;
            Status = GpsStatus.Off;
            ClearLocationData();
            StopReceivingData();
        }

        /// <summary>
        /// Handlers are detached before each source is disposed, and each field is set to null so
        /// the next start builds new objects.
        /// </summary>
        private void StopReceivingData()
        {
            if (_geoCoordinateWatcher != null)
            {
                GeoCoordinateWatcher.PositionChanged -= GeoCoordinateWatcher_PositionChanged;
                GeoCoordinateWatcher.StatusChanged -= GeoCoordinateWatcher_StatusChanged;
                GeoCoordinateWatcher.Stop();
                GeoCoordinateWatcher.Dispose();
                _geoCoordinateWatcher = null;
            }

            if (_externalDevice != null)
            {
                _externalDevice.MessageReceived -= NmeaMessageReceived;
                _externalDevice.Dispose();
                _externalDevice = null;
            }

            if (_externalPort != null)
            {
                // The port is disposed after the device that reads from it.
                _externalPort.Dispose();
                _externalPort = null;
            }

            ClearNmeaMessages();
        }

        private void StartReceivingData()
        {
            // Exactly one source is started; because the handlers check the same setting, changing
            // it takes effect only through Restart or a new Start.
            if (Program.Settings.MapGpsExternal)
            {
                StartExternalDevice();
            }
            else
            {
                GeoCoordinateWatcher.Start();
            }
            ClearNmeaMessages();
        }

        private void StartExternalDevice()
        {
            // With no port name or no baud rate nothing is opened and no error is shown, so Status
            // stays Initializing until Stop or Restart.
            if (!string.IsNullOrEmpty(Program.Settings.MapGpsExternalPort))
            {
                if (Program.Settings.MapGpsExternalBaudRate != null)
                {
                    try
                    {
                        _externalPort = new System.IO.Ports.SerialPort(Program.Settings.MapGpsExternalPort, Program.Settings.MapGpsExternalBaudRate.Value);
                        _externalPort.Open();
                        _externalDevice = new SerialPortGpsDevice(_externalPort);
                        _externalDevice.MessageReceived += NmeaMessageReceived;
                        // OpenAsync is awaited in a separate helper, so this method returns
                        // before the device has finished opening.
                        OpenExternalDevice(_externalDevice);
                    }
                    catch (Exception ex)
                    {
                        // The failure is logged and shown to the user through the parent view
                        // model; IsEnabled stays true and Status stays Initializing.
                        _log.Error(ex);
                        Parent.ShowErrorDialog(LocalizationHelper.GetLocalized("Messages.GpsDeviceError"));
                    }
                }
            }
        }

        private async void OpenExternalDevice(NmeaDevice device)
        {
            try
            {
                await device.OpenAsync();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                if (device == _externalDevice)
                {
                    Parent.ShowErrorDialog(LocalizationHelper.GetLocalized("Messages.GpsDeviceError"));
                }
            }
        }

        /// <summary>
        /// Resets every reading and still raises LocationChanged so listeners drop the old
        /// position; with no location, OnLocationChanged leaves Status unchanged.
        /// </summary>
        private void ClearLocationData()
        {
            Latitude = null;
            Longitude = null;
            Accuracy = null;
            Speed = null;
            Altitude = null;
            Course = null;
            Timestamp = null;
            NumberOfSatellites = null;
            OnLocationChanged();
        }

        /// <summary>
        /// Null only when both inputs are missing; otherwise the larger one, with a missing input
        /// counted as 0, e.g. (5, null) gives 5 and (3, 8) gives 8.
        /// </summary>
        private double? GetTotalAccuracy(double? horizontalAccuracy, double? verticalAccuracy)
        {
            if (horizontalAccuracy == null && verticalAccuracy == null)
            {
                return null;
            }

            return Math.Max(horizontalAccuracy ?? 0, verticalAccuracy ?? 0);
        }

        private double? MpsToKmph(double? val)
        {
            // Metres per second times 3.6 gives km/h, e.g. 10 becomes 36; null passes through.
            return val.HasValue ? val.Value * 3.6 : val;
        }

        /// <summary>
        /// Does nothing while disabled; otherwise Status drops to Initializing and the data are
        /// cleared before the source is rebuilt, so no stale fix shows during the switch.
        /// </summary>
        public void Restart()
        {
            if (IsEnabled)
            {
                Status = GpsStatus.Initializing;  
                ClearLocationData();
                StopReceivingData();
                StartReceivingData();
            }
        }

        public void ClearNmeaMessages()
        {
            NmeaMessages = null;
            _nmeaLog.Clear();
        }

        #endregion

        #region Event Handlers

        private void GeoCoordinateWatcher_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            // Only readings from the internal source while it reports Ready are used.
            if (IsEnabled && !Program.Settings.MapGpsExternal && GeoCoordinateWatcher.Status == GeoPositionStatus.Ready)
            {
                // The coordinate is read from the watcher's current Position, while the timestamp
                // comes from the event arguments.
                var coord = GeoCoordinateWatcher.Position.Location;
                if (!coord.IsUnknown)
                {
                    Latitude = coord.Latitude.NaNToNull();
                    Longitude = coord.Longitude.NaNToNull();
                    // Horizontal and vertical accuracy are folded into one value by
                    // GetTotalAccuracy.
                    Accuracy = GetTotalAccuracy(coord.HorizontalAccuracy.NaNToNull(), coord.VerticalAccuracy.NaNToNull());
                    Speed = MpsToKmph(coord.Speed.NaNToNull());
                    Altitude = coord.Altitude.NaNToNull();
                    Course = coord.Course.NaNToNull();
                    Timestamp = e.Position.Timestamp.LocalDateTime;
                    OnLocationChanged();
                }
                else
                {
                    // An unknown coordinate clears the readings but leaves Status as it is.
                    ClearLocationData();
                }
            }
        }

        private void GeoCoordinateWatcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            // Any status other than Ready drops back to Initializing and clears the readings; the
            // Status check keeps repeated notifications from clearing again.
            if (IsEnabled && !Program.Settings.MapGpsExternal && e.Status != GeoPositionStatus.Ready && Status != GpsStatus.Initializing)
            {
                Status = GpsStatus.Initializing;
                ClearLocationData();
            }
        }

        private void NmeaMessageReceived(object sender, NmeaMessageReceivedEventArgs args)
        {
            // Messages are ignored unless enabled with the external source selected, which also
            // drops messages that arrive after Stop.
            if (!IsEnabled || !Program.Settings.MapGpsExternal) return;

            if (LogNmeaMessages)
            {
                _nmeaLog.AppendLine(args.Message.ToString());
                // The whole accumulated text is republished on each message, so NmeaMessages keeps
                // growing until ClearNmeaMessages runs on the next start or stop.
                NmeaMessages = _nmeaLog.ToString();
            }
            if (args.Message is Zda zda)
            {
                // The ZDA time sentence updates Timestamp in any status, even before a fix.
                Timestamp = zda.FixDateTime.LocalDateTime;
            }
            else if (args.Message is Gga gga)
            {
                if (gga.Quality == Gga.FixQuality.Invalid)
                {
                    // An invalid GGA fix clears the readings only on the first such message, not
                    // on every repeated invalid one.
                    if (Status != GpsStatus.Initializing)
                    {
                        Status = GpsStatus.Initializing;
                        ClearLocationData();
                    }
                }
                else
                {
                    // A valid GGA fix supplies position and satellite count, and OnLocationChanged
                    // then switches Initializing to On.
                    Latitude = gga.Latitude.NaNToNull();
                    Longitude = gga.Longitude.NaNToNull();
                    Altitude = gga.Altitude.NaNToNull();
                    NumberOfSatellites = gga.NumberOfSatellites;
                    OnLocationChanged();
                }
            }
            else if (args.Message is Gst gst)
            {
                // GST and VTG values are applied only while On, so they cannot fill fields before
                // the first GGA fix or after a clear.
                if (Status == GpsStatus.On)
                {
                    // Accuracy takes the larger of the latitude and longitude sigma errors, e.g.
                    // 1.2 and 0.8 give 1.2.
                    Accuracy = GetTotalAccuracy(gst.SigmaLatitudeError.NaNToNull(), gst.SigmaLongitudeError.NaNToNull());
                }
            }
            else if (args.Message is Vtg vtg)
            {
                if (Status == GpsStatus.On)
                {
                    // VTG already carries km/h, so no conversion is applied, unlike the
                    // location-service path.
                    Speed = vtg.SpeedKph.NaNToNull();
                    Course = vtg.CourseTrue.NaNToNull();
                }
            }
        }

        #endregion

        #region IDisposable Support

        private bool _disposedValue;

        /// <summary>
        /// Runs only once, guarded by _disposedValue; it stops the active source and releases the
        /// parent reference.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    StopReceivingData();
                    Parent = null;
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
