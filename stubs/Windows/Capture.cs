// Stand-in for the Windows Runtime camera and microphone API (Windows.Media.Capture and the types
// around it), which is not served here and has no runtime outside Windows 10: this stand-in
// reports the API as absent and finds no capture devices, so capture fails as on a machine without
// them. In-memory streams work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Media.MediaProperties;
using Windows.Storage.Streams;

namespace Windows.Foundation.Metadata
{
    public static class ApiInformation
    {
        /// <summary>No Windows Runtime type is present in this stand-in.</summary>
        public static bool IsTypePresent(string typeName) => false;
    }
}

namespace Windows.Devices.Enumeration
{
    public enum DeviceClass { All = 0, AudioCapture = 1, AudioRender = 2, PortableStorageDevice = 3, VideoCapture = 4 }

    public enum Panel { Unknown = 0, Front = 1, Back = 2, Top = 3, Bottom = 4, Left = 5, Right = 6 }

    public sealed class EnclosureLocation
    {
        public Panel Panel { get; internal set; }
    }

    public sealed class DeviceInformation
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public EnclosureLocation EnclosureLocation { get; internal set; }

        /// <summary>The devices of the class; none in this stand-in.</summary>
        public static Task<IReadOnlyList<DeviceInformation>> FindAllAsync(DeviceClass deviceClass)
            => Task.FromResult<IReadOnlyList<DeviceInformation>>(new DeviceInformation[0]);
    }
}

namespace Windows.Storage.Streams
{
    public interface IRandomAccessStream : IDisposable
    {
    }

    /// <summary>A random-access stream held in memory.</summary>
    public sealed class InMemoryRandomAccessStream : IRandomAccessStream
    {
        internal readonly MemoryStream Data = new MemoryStream();

        public void Dispose() => Data.Dispose();
    }
}

namespace Windows.Media.MediaProperties
{
    public enum MediaStreamType { VideoPreview = 0, VideoRecord = 1, Audio = 2, Photo = 3 }

    public enum VideoEncodingQuality { Auto = 0, HD1080p = 1, HD720p = 2, Wvga = 3, Ntsc = 4, Pal = 5, Vga = 6, Qvga = 7 }

    public enum AudioEncodingQuality { Auto = 0, High = 1, Medium = 2, Low = 3 }

    public interface IMediaEncodingProperties
    {
    }

    public sealed class VideoEncodingProperties : IMediaEncodingProperties
    {
        public uint Width { get; set; }
        public uint Height { get; set; }
        public uint Bitrate { get; set; }
    }

    public sealed class ImageEncodingProperties : IMediaEncodingProperties
    {
        public static ImageEncodingProperties CreateJpeg() => new ImageEncodingProperties();
    }

    public sealed class MediaEncodingProfile
    {
        public VideoEncodingProperties Video { get; set; } = new VideoEncodingProperties();
        /// <summary>
        /// Ignores the quality and leaves Video at zero width, height and bitrate; the platform
        /// fills these in from the quality.
        /// </summary>
        public static MediaEncodingProfile CreateWmv(VideoEncodingQuality quality) => new MediaEncodingProfile();
        public static MediaEncodingProfile CreateMp3(AudioEncodingQuality quality) => new MediaEncodingProfile { Video = null };
    }
}

namespace Windows.Media.Devices
{
    public sealed class VideoDeviceController
    {
        internal VideoDeviceController() { }

        /// <summary>
        /// Gives an empty list for every stream type, where the platform lists the formats the
        /// device supports.
        /// </summary>
        public IReadOnlyList<IMediaEncodingProperties> GetAvailableMediaStreamProperties(MediaStreamType mediaStreamType)
            => new IMediaEncodingProperties[0];

        /// <summary>
        /// Throws whatever properties are passed, where the platform applies a format the device
        /// supports.
        /// </summary>
        public Task SetMediaStreamPropertiesAsync(MediaStreamType mediaStreamType, IMediaEncodingProperties mediaEncodingProperties)
            => throw new InvalidOperationException("The stream properties are not available from this device.");
    }
}

namespace Windows.Media.Capture
{
    public enum StreamingCaptureMode { AudioAndVideo = 0, Audio = 1, Video = 2 }

    public sealed class MediaCaptureInitializationSettings
    {
        public string VideoDeviceId { get; set; }
        public string AudioDeviceId { get; set; }
        public StreamingCaptureMode StreamingCaptureMode { get; set; }
    }

    /// <summary>Capture from a camera or microphone; initializing fails, as no device exists here.</summary>
    public sealed class MediaCapture : IDisposable
    {
        private bool _initialized;

        public Windows.Media.Devices.VideoDeviceController VideoDeviceController { get; } = new Windows.Media.Devices.VideoDeviceController();

        public Task InitializeAsync() => InitializeAsync(new MediaCaptureInitializationSettings());

        /// <summary>
        /// Ignores the settings and always returns a faulted task, so _initialized stays false and
        /// each capture method below throws InvalidOperationException; the platform initializes
        /// when a device and access to it exist.
        /// </summary>
        public Task InitializeAsync(MediaCaptureInitializationSettings mediaCaptureInitializationSettings)
        {
            var failed = new TaskCompletionSource<bool>();
            failed.SetException(new UnauthorizedAccessException("No capture device is available."));
            return failed.Task;
        }

        public Task StartPreviewAsync() => RequireInitialized();
        public Task StopPreviewAsync() => RequireInitialized();
        public Task CapturePhotoToStreamAsync(ImageEncodingProperties type, IRandomAccessStream stream) => RequireInitialized();
        public Task StartRecordToStreamAsync(MediaEncodingProfile encodingProfile, IRandomAccessStream stream) => RequireInitialized();
        public Task StopRecordAsync() => RequireInitialized();

        public void Dispose() => _initialized = false;

        private Task RequireInitialized()
        {
            if (!_initialized)
                throw new InvalidOperationException("The MediaCapture is not initialized.");
            return Task.FromResult(true);
        }
    }
}

namespace Windows.UI.Xaml.Controls
{
    /// <summary>The UWP element that shows a capture preview.</summary>
    public class CaptureElement
    {
        public Windows.Media.Capture.MediaCapture Source { get; set; }
    }
}

namespace System.IO
{
    /// <summary>Stream adapters between Windows Runtime and .NET streams (System.Runtime.WindowsRuntime).</summary>
    public static class WindowsRuntimeStreamExtensions
    {
        /// <summary>A .NET stream over the same data.</summary>
        public static Stream AsStream(this IRandomAccessStream windowsRuntimeStream)
        {
            // Only InMemoryRandomAccessStream is adapted, rewound to position 0; any other stream
            // throws NotSupportedException, where the platform adapter accepts any random-access
            // stream.
            if (windowsRuntimeStream is InMemoryRandomAccessStream memory)
            {
                memory.Data.Position = 0;
                return new NonClosingStream(memory.Data);
            }
            throw new NotSupportedException("The stream cannot be adapted.");
        }

        private sealed class NonClosingStream : Stream
        {
            private readonly Stream _inner;
            public NonClosingStream(Stream inner) { _inner = inner; }
            public override bool CanRead => _inner.CanRead;
            public override bool CanSeek => _inner.CanSeek;
            public override bool CanWrite => _inner.CanWrite;
            public override long Length => _inner.Length;
            public override long Position { get => _inner.Position; set => _inner.Position = value; }
            public override void Flush() => _inner.Flush();
            public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, count);
            public override long Seek(long offset, SeekOrigin origin) => _inner.Seek(offset, origin);
            public override void SetLength(long value) => _inner.SetLength(value);
            public override void Write(byte[] buffer, int offset, int count) => _inner.Write(buffer, offset, count);
        }
    }
}
