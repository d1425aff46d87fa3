/*
 * Drives the MediaElement of the attached view to play audio and video. IsPlaying is the one
 * switch: Play and Pause set it, and its change notification runs UpdatePlayingState, which starts
 * or stops both the element and the 500 ms position timer. Each timer tick copies the player's
 * position into SeekPosition as a 0–100 percentage and into the elapsed and remaining time texts.
 * A SeekPosition change coming from the user moves the player through Seek, while the
 * _updatingPosition flag marks changes made by UpdatePosition. The control panel is always shown
 * unless a video is playing, and then it appears for 5 s after ShowControlPanelTemp. Setting
 * MultimediaPath pauses playback.
 */
using iSiMAN5.ViewModels.Base;
using iSiMAN5.ViewModels.Interfaces;
using System;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Caliburn.Micro;
using iSiMAN5.Views.InventoryItem.Detail.Multimedia.Preview;
using Timer = System.Timers.Timer;

namespace iSiMAN5.ViewModels.InventoryItem.Detail.Multimedia.Preview
{
    /// <summary>
    /// Player for MP3 and WMV files.
    /// </summary>
    class MultimediaPlayerViewModel : ViewModelBase, IAttachmentPreview, IViewAware
    {
        #region Fields

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread pool thread, which is why UpdatePosition
        /// switches to the UI thread before it reads the player.
        /// </summary>
        private readonly Timer _positionTimer = new Timer(500);
        /// <summary>
        /// With AutoReset set to false, the timer fires once per Start, so the panel hides once, 5
        /// s after it was shown.
        /// </summary>
        private readonly Timer _controlPanelTempTimer = new Timer(5000) {AutoReset = false};

        /// <summary>
        /// Ensures the media event handlers are attached only once, even when AttachView is called
        /// repeatedly.
        /// </summary>
        private bool _inited;
        private bool _updatingPosition;
        protected MultimediaPlayerView _view;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MultimediaPlayerViewModel"/> class.
        /// </summary>
        public MultimediaPlayerViewModel()
        {
            _positionTimer.Elapsed += (o, e) => { UpdatePosition(); };
            // This runs on a timer thread, so the visibility notifications are raised from that
            // thread.
            _controlPanelTempTimer.Elapsed += (o, e) => { IsControlPanelVisibleTemp = false; };

            PropertyChanged += (o, e) =>
                {
                    switch (e.PropertyName)
                    {
                        case nameof(IsPlaying):
                            UpdatePlayingState();
                            break;
                        case nameof(SeekPosition):
                            Seek();
                            break;
                        case nameof(MultimediaPath):
                            // Pausing touches the MediaElement, so it is sent to the UI thread.
                            Execute.OnUIThread(() => Pause());
                            break;
                    }
                };
        }

        #endregion

        #region Public properties

        private string mvMultimediaPath;

        /// <summary>
        /// Gets or sets path to multimedia file.
        /// </summary>
        public string MultimediaPath
        {
            get
            {
                return mvMultimediaPath;
            }

            set
            {
                // There is no equality check, so assigning the same path again still raises the
                // change and pauses playback.
                mvMultimediaPath = value;
                OnPropertyChanged(nameof(MultimediaPath));
            }
        }

        private bool mvIsPlaying;

        /// <summary>
        /// Gets whether the multimedia is currently playing.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return mvIsPlaying;
            }

            private set
            {
                if (mvIsPlaying == value)
                {
                    return;
                }

                mvIsPlaying = value;
                // Panel visibility depends on IsPlaying, so it is re-raised with it.
                OnPropertyChanged(nameof(IsControlPanelVisible));
                OnPropertyChanged(nameof(IsPlaying));
            }
        }

        private double mvSeekPosition;

        /// <summary>
        /// Gets or sets seek position.
        /// </summary>
        public double SeekPosition
        {
            get
            {
                return mvSeekPosition;
            }

            set
            {
                // Unchanged values return early, so Seek is not invoked when a timer tick reports
                // the same percentage.
                if (mvSeekPosition == value)
                {
                    return;
                }

                mvSeekPosition = value;
                OnPropertyChanged(nameof(SeekPosition));
            }
        }

        private string mvElapsedTime;

        /// <summary>
        /// Gets or sets the elapsed time.
        /// </summary>
        public string ElapsedTime
        {
            get
            {
                return mvElapsedTime;
            }

            private set
            {
                if (string.Equals(mvElapsedTime, value, StringComparison.Ordinal))
                {
                    return;
                }

                mvElapsedTime = value;
                OnPropertyChanged(nameof(ElapsedTime));
            }
        }

        private string mvRemainingTime;

        /// <summary>
        /// Gets or sets the remaining time.
        /// </summary>
        public string RemainingTime
        {
            get
            {
                return mvRemainingTime;
            }

            private set
            {
                if (string.Equals(mvRemainingTime, value, StringComparison.Ordinal))
                {
                    return;
                }

                mvRemainingTime = value;
                OnPropertyChanged(nameof(RemainingTime));
            }
        }

        private bool mvIsControlPanelVisibleTemp;

        /// <summary>
        /// Gets whether the control panel is visible temporarily.
        /// </summary>
        private bool IsControlPanelVisibleTemp
        {
            get
            {
                return mvIsControlPanelVisibleTemp;
            }

            set
            {
                if (mvIsControlPanelVisibleTemp == value)
                {
                    return;
                }

                mvIsControlPanelVisibleTemp = value;
                OnPropertyChanged(nameof(IsControlPanelVisible));
                OnPropertyChanged(nameof(IsControlPanelVisibleTemp));
            }
        }

        private bool mvHasVideo;

        /// <summary>
        /// Gets whether the mutimedia file has video.
        /// </summary>
        public bool HasVideo
        {
            get
            {
                return mvHasVideo;
            }

            private set
            {
                if (mvHasVideo == value)
                {
                    return;
                }

                mvHasVideo = value;
                OnPropertyChanged(nameof(IsControlPanelVisible));
                OnPropertyChanged(nameof(HasVideo));
            }
        }

        /// <summary>
        /// Gets whether the control panel is visible.
        /// </summary>
        public bool IsControlPanelVisible
        {
            get
            {
                // An audio file that is playing, or a paused video, always shows the panel; only a
                // playing video falls back to the temporary flag.
                if (!IsPlaying || !HasVideo)
                {
                    return true;
                }

                return IsControlPanelVisibleTemp;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Handle view attached.
        /// </summary>
        /// <param name="view">Attached view.</param>
        /// <param name="context">View context.</param>
        public void AttachView(object view, object context = null)
        {
            _view = view as MultimediaPlayerView;

            if (_view != null)
            {
                if (!_inited)
                {
                    _view.Player.MediaEnded += Player_MediaEnded;
                    _view.Player.Loaded += Player_Loaded;
                    _view.Player.MediaOpened += Player_MediaOpened;
                    _inited = true;
                }

                ViewAttached?.Invoke(this, new ViewAttachedEventArgs
                {
                    Context = context,
                    View = view
                });
            }
        }

        /// <summary>
        /// Get view.
        /// </summary>
        /// <param name="context">View context.</param>
        /// <returns>View.</returns>
        public object GetView(object context = null)
        {
            return _view;
        }

        /// <summary>
        /// Occurs when attached view is attached.
        /// </summary>
        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        #endregion

        #region Event listeners

        /// <summary>
        /// Handler for <see cref="MediaElement.MediaEnded"/> event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void Player_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Setting SeekPosition to 0 runs Seek, which moves the player back to the start and
            // resets the time texts.
            Pause();
            SeekPosition = 0;
        }

        /// <summary>
        /// Handler for <see cref="MediaElement.Loaded"/> event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void Player_Loaded(object sender, RoutedEventArgs e)
        {
            if (_view != null)
            {
                // Playing and then at once pausing while muted starts the element on the media
                // with no sound and leaves it paused; MediaOpened later unmutes the player.
                _view.Player.ScrubbingEnabled = false;
                _view.Player.IsMuted = true;
                _view.Player.Play();
                _view.Player.Pause();
            }
        }

        /// <summary>
        /// Handler for <see cref="MediaElement.MediaOpened"/> event.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void Player_MediaOpened(object sender, RoutedEventArgs e)
        {
            // HasVideo comes from the opened media, and scrubbing, which renders frames while
            // seeking, is switched on only for video.
            HasVideo = _view.Player.HasVideo;

            if (HasVideo)
            {
                _view.Player.ScrubbingEnabled = true;
            }

            // The player is rewound and unmuted before the first position update. For a 3-minute
            // file, UpdatePosition then shows "00:00:00" elapsed and "00:03:00" remaining.
            _view.Player.Position = TimeSpan.FromTicks(0);
            _view.Player.IsMuted = false;

            UpdatePosition();
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// Dispose the ViewModel.
        /// </summary>
        /// <param name="disposing">Whether managed resources should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Setting IsPlaying to false here runs UpdatePlayingState, which stops the element
                // and the position timer if playback was running.
                IsPlaying = false;
            }
        }

        #endregion

        #region Command methods

        /// <summary>
        /// Play.
        /// </summary>
        public void Play()
        {
            IsPlaying = true;
        }

        /// <summary>
        /// Pause.
        /// </summary>
        public void Pause()
        {
            IsPlaying = false;
        }

        /// <summary>
        /// Seek drag started.
        /// </summary>
        public void SeekDragStarted()
        {
            // During a drag only the element is paused, while IsPlaying stays true, so
            // SeekDragCompleted knows to resume; when nothing is playing, both methods do nothing.
            if (!IsPlaying)
            {
                return;
            }

            if (_view != null)
            {
                _view.Player.Pause();
            }
        }

        /// <summary>
        /// Seek drag completed.
        /// </summary>
        public void SeekDragCompleted()
        {
            if (!IsPlaying)
            {
                return;
            }

            if (_view != null)
            {
                _view.Player.Play();
            }
        }

        /// <summary>
        /// Show control panel temporarily.
        /// </summary>
        public void ShowControlPanelTemp()
        {
            IsControlPanelVisibleTemp = true;
            // When the timer elapses, its handler clears the flag and hides the panel again during
            // video playback.
            _controlPanelTempTimer.Stop();
            _controlPanelTempTimer.Start();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Save preview changes.
        /// </summary>
        public Task SaveChanges()
        {
            // Save do not do anything
            return Task.CompletedTask;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Update the <see cref="MediaElement"/> on playing state change.
        /// </summary>
        private void UpdatePlayingState()
        {
            // Before a view is attached, a change of IsPlaying only updates the flag and neither
            // the player nor the timer is touched.
            if (_view != null)
            {
                if (IsPlaying)
                {
                    _view.Player.Play();
                    _positionTimer.Start();
                }
                else
                {
                    _view.Player.Pause();
                    _positionTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Update media position.
        /// </summary>
        private void UpdatePosition()
        {
            if (_view != null)
            {
                Execute.OnUIThread(() =>
                    {
                        var naturalDuration = _view.Player.NaturalDuration;

                        // NaturalDuration has no time span until the media is opened, and the
                        // update is skipped until then.
                        if (naturalDuration.HasTimeSpan)
                        {
                            double duration = naturalDuration.TimeSpan.TotalMilliseconds;
                            double currentDuration = _view.Player.Position.TotalMilliseconds;
                            double ratio = currentDuration / duration;

                            // Example: a 200,000 ms file at 50,000 ms gives a ratio of 0.25, so
                            // SeekPosition is 25.
                            // Seek returns early while this flag is true, so the SeekPosition
                            // written during this update is not treated as a user seek.
                            _updatingPosition = true;
                            try
                            {
                                SeekPosition = 100 * ratio;
                            }
                            finally
                            {
                                _updatingPosition = false;
                            }

                            // The texts use an hh:mm:ss format: at 50 s into a 200 s file,
                            // ElapsedTime is "00:00:50" and RemainingTime is "00:02:30".
                            ElapsedTime = _view.Player.Position.ToString(@"hh\:mm\:ss");
                            RemainingTime = (naturalDuration.TimeSpan - _view.Player.Position).ToString(@"hh\:mm\:ss");
                        }
                    });
            }
        }

        /// <summary>
        /// Seek media position.
        /// </summary>
        private void Seek()
        {
            // Changes written by UpdatePosition are ignored, so that only user-driven SeekPosition
            // changes move the player.
            if (_updatingPosition)
            {
                return;
            }

            if (_view != null)
            {
                if (_view.Player.NaturalDuration.HasTimeSpan)
                {
                    double duration = _view.Player.NaturalDuration.TimeSpan.TotalMilliseconds;
                    // This is the inverse of UpdatePosition: a SeekPosition of 25 on a 200,000 ms
                    // file moves the player to 50,000 ms.
                    double ratio = SeekPosition / 100;
                    TimeSpan position = TimeSpan.FromMilliseconds(duration * ratio);
                    _view.Player.Position = position;
                    ElapsedTime = position.ToString(@"hh\:mm\:ss");
                    RemainingTime = (_view.Player.NaturalDuration.TimeSpan - position).ToString(@"hh\:mm\:ss");
                }
            }
        }

        #endregion
    }
}
