// Stand-in for Xam.Plugin.Media (not served by NuGet here): the camera and the photo library hand
// out the file the phone's host named last (Phone.NextPhoto), or nothing, as a cancelled pick does.
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using StandIns;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions { }
    public class PickMediaOptions { }

    public class MediaFile
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
    }

    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Media();

        class Media : IMedia
        {
            static Task<MediaFile> Photo() => Task.FromResult(Phone.TakePhoto() is string path ? new MediaFile(path) : null);
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default) => Photo();
            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default) => Photo();
        }
    }
}
