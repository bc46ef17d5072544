/*
 * Markup extension that turns a ResourceId into an image source loaded from an embedded resource;
 * ResourceId can be set as the element's XAML content.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WellaTor.MarkupExtensions
{
    [ContentProperty("ResourceId")]
    public class EmbeddedImage : IMarkupExtension
    {
        public string ResourceId { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A blank or whitespace-only id yields null, so no image is shown.
            if (string.IsNullOrWhiteSpace(ResourceId))
            {
                return null;
            }
            return ImageSource.FromResource(ResourceId);
        }
    }
}
