// Stand-in for the Xam.Plugin.Media package (not served by the registry): the members the app
// calls. The "camera" writes a small picture file to the temp folder and hands it back as a MediaFile.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize { Small, Medium, Large, Full, Custom, MaxWidthHeight }

    public enum CameraDevice { Rear, Front }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public int CustomPhotoSize { get; set; } = 100;
        public PhotoSize PhotoSize { get; set; }
        public int? MaxWidthHeight { get; set; }
        public CameraDevice DefaultCamera { get; set; }
    }

    public sealed class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        public void Dispose() { }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; set; } = new MediaImplementation();
    }

    class MediaImplementation : IMedia
    {
        // A 1x1 grey PNG: what the stand-in camera "sees".
        static readonly byte[] Picture = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNoAAAAggCBd81ytgAAAABJRU5ErkJggg==");

        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>
        /// Fixed true; the plugin reports whether the device has a camera.
        /// </summary>
        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        /// <summary>
        /// Ignores size, quality, album and camera options and returns a file at once, where the
        /// plugin opens the camera and gives null on cancel.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            string folder = Path.Combine(Path.GetTempPath(), "camera", options?.Directory ?? "");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, options?.Name ?? $"IMG_{DateTime.Now:yyyyMMdd_HHmmssfff}.png");
            File.WriteAllBytes(path, Picture);
            return Task.FromResult(new MediaFile(path));
        }
    }
}
