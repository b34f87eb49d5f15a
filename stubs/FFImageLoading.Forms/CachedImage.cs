// Stands for FFImageLoading's CachedImage: an image view whose caching settings the XAML sets;
// the image itself is Forms' own Image.
using Xamarin.Forms;

namespace FFImageLoading.Cache
{
    public enum CacheType { Memory, Disk, All, None }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty CacheTypeProperty = BindableProperty.Create(nameof(CacheType), typeof(FFImageLoading.Cache.CacheType?), typeof(CachedImage), null);
        public static readonly BindableProperty CacheDurationProperty = BindableProperty.Create(nameof(CacheDuration), typeof(TimeSpan?), typeof(CachedImage), null);
        public static readonly BindableProperty FadeAnimationForCachedImagesProperty = BindableProperty.Create(nameof(FadeAnimationForCachedImages), typeof(bool?), typeof(CachedImage), null);

        /// <summary>Where the loaded image is kept: memory, disk, both or nowhere.</summary>
        public FFImageLoading.Cache.CacheType? CacheType { get => (FFImageLoading.Cache.CacheType?)GetValue(CacheTypeProperty); set => SetValue(CacheTypeProperty, value); }
        /// <summary>How long a cached image stays valid; zero keeps none.</summary>
        public TimeSpan? CacheDuration { get => (TimeSpan?)GetValue(CacheDurationProperty); set => SetValue(CacheDurationProperty, value); }
        public bool? FadeAnimationForCachedImages { get => (bool?)GetValue(FadeAnimationForCachedImagesProperty); set => SetValue(FadeAnimationForCachedImagesProperty, value); }
    }
}
