/*
 * Collects WPF bitmap frames and writes them to disk with an encoder chosen from the target file's
 * extension. Every image name owns its own encoder in _encoders, and the IFrameAdder strategy
 * decides where a frame goes. Multipage puts every frame into the default encoder, so one file
 * holds them all. Multifile sends each frame to the encoder for its name, so each name becomes a
 * separate file. Callers add frames through AddBitmap and then call Save, which writes one file
 * per encoder that received frames.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace TACViewerLibrary.Graph.WikiPathways.Export
{
    class BitmapSaver
    {
        private static readonly string DefaultImageName = string.Empty;
        public static readonly IFrameAdder Multipage = new MultipageFrameAdder();
        public static readonly IFrameAdder Multifile = new MultifileFrameAdder();

        private readonly string _fileName;
        private readonly IFrameAdder _frameAdder;
        /// <summary>
        /// Keyed by image name. The default entry is created in the constructor and serves null or
        /// empty names, so it exists for the whole lifetime of the saver.
        /// </summary>
        private readonly Dictionary<string, BitmapEncoder> _encoders = new Dictionary<string, BitmapEncoder>(); 

        public BitmapSaver(string fileName, IFrameAdder frameAdder)
        {
            _fileName = fileName;
            _frameAdder = frameAdder;
            // Must come before the check below, because EncoderSupportsMultipleFrames reads the
            // default encoder's codec info.
            _encoders.Add(DefaultImageName, CreateBitmapEncoderInstance());
            // When the chosen format cannot hold several frames, multipage requests are switched
            // to multifile. Named frames then get their own files, and unnamed ones still share
            // the default encoder.
            if (!EncoderSupportsMultipleFrames() && _frameAdder is MultipageFrameAdder)
            {
                _frameAdder = Multifile;
            }
        }

        public void AddBitmap(BitmapSource bitmap, string imageName = null)
        {
            var frame = BitmapFrame.Create(bitmap);
            _frameAdder.AddFrame(this, frame, imageName);
        }

        private BitmapEncoder GetEncoder(string imageName)
        {
            // Null or empty names all share the default encoder.
            if (string.IsNullOrEmpty(imageName))
            {
                return _encoders[DefaultImageName];
            }
            // The first frame for a new name lazily creates an encoder of the same format, derived
            // from _fileName.
            if (!_encoders.ContainsKey(imageName))
            {
                _encoders.Add(imageName, CreateBitmapEncoderInstance());
            }
            return _encoders[imageName];
        }

        private bool EncoderSupportsMultipleFrames()
        {
            // Multi-frame output needs two things: the codec must report support for it, and it
            // must not be the codec whose friendly name is "GIF Encoder".
            return _encoders[DefaultImageName].CodecInfo.FriendlyName != "GIF Encoder" &&
                   _encoders[DefaultImageName].CodecInfo.SupportsMultipleFrames;
        }

        internal interface IFrameAdder
        {
            void AddFrame(BitmapSaver saver, BitmapFrame frame, string imageName);
        }

        private class MultipageFrameAdder : IFrameAdder
        {
            public void AddFrame(BitmapSaver saver, BitmapFrame frame, string imageName)
            {
                // The name is ignored, so every frame lands in the one default encoder.
                saver.GetEncoder(DefaultImageName).Frames.Add(frame);
            }
        }

        private class MultifileFrameAdder : IFrameAdder
        {
            public void AddFrame(BitmapSaver saver, BitmapFrame frame, string imageName)
            {
                saver.GetEncoder(imageName).Frames.Add(frame);
            }
        }

        public void Save()
        {
            foreach (var encoder in _encoders)
            {
                SaveFileForCurrentEncoder(encoder);
            }
        }

        private void SaveFileForCurrentEncoder(KeyValuePair<string, BitmapEncoder> encoderItem)
        {
            // Encoders without frames are skipped. In multifile mode, if every frame was named, no
            // file is written under the plain _fileName.
            if (encoderItem.Value.Frames.Count == 0)
            {
                return;
            }
            var name = encoderItem.Key;
            using (Stream stream = GetFileStream(GetCurrentFileName(name)))
                encoderItem.Value.Save(stream);
        }

        private string GetCurrentFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return _fileName;
            }
            // Example: "C:\out\map.png" with name "p1" gives "C:\out\map_p1.png".
            var directory = Path.GetDirectoryName(_fileName);
            var fileName = Path.GetFileNameWithoutExtension(_fileName);
            var extension = Path.GetExtension(_fileName);
            return Path.Combine(directory, fileName + "_" + name + extension);
        }

        private static Stream GetFileStream(string fileName)
        {
            // File.Create replaces any existing file at that path.
            return File.Create(fileName);
        }

        private BitmapEncoder CreateBitmapEncoderInstance()
        {
            string extension = Path.GetExtension(_fileName);
            // Any extension not listed, including none at all, falls through to PNG.
            switch (extension)
            {
                case ".tif":
                case ".tiff":
                    return new TiffBitmapEncoder();
                case ".bmp":
                    return new BmpBitmapEncoder();
                case ".jpg":
                case ".jpeg":
                    return new JpegBitmapEncoder();
                case ".gif":
                    return new GifBitmapEncoder();
                default:
                    return new PngBitmapEncoder();
            }
        }
    }
}
