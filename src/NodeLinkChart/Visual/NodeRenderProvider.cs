/*
 * Supplies small icon images for nodes by id. NodeRenderProvider exposes one ImageProvider, which
 * maps a fixed set of ids beginning with an underscore to PNG files embedded in this assembly.
 * Each PNG is decoded the first time it is asked for, and the decoded frame is kept in a
 * dictionary. Every request returns a fresh Image control 16 units wide that points at the shared
 * cached frame.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Markup;
using System.Reflection;
using NodeLinkChart.Model;
using NodeLinkChart.Layout;


namespace NodeLinkChart.Visual
{
    public class NodeRenderProvider : INodeRenderProvider
    {

        public ITextImageProvider ImageProvider
        {
            get
            {
                return _imageProvider;
            }
        }
        /// <summary>
        /// Created together with the provider, so all callers of ImageProvider share one cache.
        /// </summary>
        private ImageProvider _imageProvider = new ImageProvider();
        
    }

    public class ImageProvider : ITextImageProvider
    {

        /// <summary>
        /// Decoded frames keyed by image id; only ids that resolved to a resource are ever added.
        /// </summary>
        private System.Collections.Generic.Dictionary<String, BitmapFrame> _imageMap = new System.Collections.Generic.Dictionary<String, BitmapFrame>();

        public Image getImage(string imageId)
        {
            // Cached ids skip the resource lookup and decoding, but a new Image is still built per
            // call, so each caller gets its own control.
            if (_imageMap.ContainsKey(imageId))
            {
                Image result = new Image();
                result.Source = _imageMap[imageId];
                result.Width = 16;
                return result;
            }
            string resource = null;
            if (imageId.Equals("_blue"))
            {
                resource = "NodeLinkChart.Images.blue16.png";
            }
            else if (imageId.Equals("_green"))
            {
                resource = "NodeLinkChart.Images.green16.png";
            }
            else if (imageId.Equals("_orange"))
            {
                resource = "NodeLinkChart.Images.orange16.png";
            }
            else if (imageId.Equals("_red"))
            {
                resource = "NodeLinkChart.Images.red16.png";
            }
            else if (imageId.Equals("_yellow"))
            {
                resource = "NodeLinkChart.Images.yellow16.png";
            }
            else if (imageId.Equals("_purple"))
            {
                resource = "NodeLinkChart.Images.purple16.png";
            }
            else if (imageId.Equals("_info"))
            {
                resource = "NodeLinkChart.Images.info.png";
            }
            else if (imageId.Equals("_document"))
            {
                resource = "NodeLinkChart.Images.document.png";
            }
            else if (imageId.Equals("_clip"))
            {
                resource = "NodeLinkChart.Images.clip.png";
            }
            else if (imageId.Equals("_calendar"))
            {
                resource = "NodeLinkChart.Images.calendar.png";
            }
            if (resource != null)
            {
                Assembly thisExe;
                // The resource is read from the assembly that defines this object's runtime type.
                thisExe = this.GetType().Assembly;
                System.IO.Stream file = thisExe.GetManifestResourceStream(resource);

                PngBitmapDecoder pngDecoder;
                pngDecoder = new PngBitmapDecoder(file, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                Image result = new Image();
                // Only the first frame of the decoded PNG is used and cached.
                result.Source = pngDecoder.Frames[0];
                result.Width = 16;
                _imageMap[imageId] = pngDecoder.Frames[0];
                return result;
            }
            // Unknown ids return null and are not cached, so each call checks them again.
            return null;
        }
    }
}
