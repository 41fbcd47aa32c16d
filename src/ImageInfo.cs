/*
 * Decodes image bytes with SkiaSharp into a list of bitmaps, each with the time it stops showing,
 * measured from the start. GIFs become one full-size bitmap per frame with running finish times.
 * Other formats become one bitmap, downscaled and re-encoded when its long edge is over the size
 * limit. LoadFile, LoadFileAsync and LoadXML only gather the bytes and pass them to LoadBytes.
 * Dispose frees the bitmaps, while RawBytes stays readable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using SkiaSharp;

namespace ZenriVel.DotNetShared
{
    public sealed class ImageInfo : IDisposable
    {
        readonly List<ImageWithDelay> imageList = new(1);

        /// <summary>
        /// ImageList is a read-only view of imageList, so frames added after construction show
        /// through it.
        /// </summary>
        private ImageInfo(byte[] bytes)
        {
            ImageList = imageList.AsReadOnly();
            RawBytes = bytes;
        }

        public IReadOnlyList<ImageWithDelay> ImageList { get; }
        public int FrameCount => ImageList.Count;
        public byte[] RawBytes { get; }
        public SKBitmap FirstImage => imageList.Count > 0 ? imageList[0].Bitmap : null;

        /// <summary>
        /// For a still image this is TimeSpan.MaxValue, the finish time its one frame is given.
        /// </summary>
        public TimeSpan TotalTime => imageList.Count > 0 ? imageList[^1].FinishTime : TimeSpan.Zero;

        public static ImageInfo LoadBytes(byte[] bytes, CancellationToken cancellationToken, int maxPixelDimension = 2048, int scaledImagedQuality = 70)
        {
            // SKCodec.Create yields null for data it cannot read, which is turned into
            // InvalidDataException.
            using (var inStream = new MemoryStream(bytes))
            using (var skStream = new SKManagedStream(inStream))
            using (var codec = SKCodec.Create(skStream) ?? throw new InvalidDataException("Not a recognised image"))
            {
                if (codec.EncodedFormat == SKEncodedImageFormat.Gif)
                {
                    var gifFrames = codec.FrameInfo;
                    var toReturn = new ImageInfo(bytes);
                    var frameClock = TimeSpan.Zero;

                    var options = new SKCodecOptions();
                    // GIF frames are decoded at full canvas size; maxPixelDimension is not applied
                    // to them.
                    var lastBitmap = new SKBitmap(new SKImageInfo(codec.Info.Width, codec.Info.Height));
                    for (int i = 0; i < gifFrames.Length; i++)
                    {
                        // Cancelling releases the frames decoded so far and the spare bitmap.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            toReturn.Dispose();
                            lastBitmap.Dispose();
                        }
                        cancellationToken.ThrowIfCancellationRequested();
                        var gifFrame = codec.FrameInfo[i];
                        // Durations of 10 ms or less become 100 ms: durations 0, 50 and 5 give
                        // finish times of 100, 150 and 250 ms.
                        int milliseconds = gifFrame.Duration <= 10 ? 100 : gifFrame.Duration;
                        frameClock = frameClock.Add(TimeSpan.FromMilliseconds(milliseconds));

                        options.FrameIndex = i;
                        // PriorFrame lets the codec draw each frame on top of the previous one
                        // when the bitmap holds it, after a Keep frame; otherwise it is -1, and the
                        // codec first decodes the frames this one needs itself.
                        options.PriorFrame = i > 0 && gifFrames[i - 1].DisposalMethod == SKCodecAnimationDisposalMethod.Keep ? i - 1 : -1;
                        codec.GetPixels(lastBitmap.Info, lastBitmap.GetPixels(), options);
                        // The stored bitmap now belongs to the frame list, so the next frame needs
                        // another bitmap.
                        toReturn.imageList.Add(new ImageWithDelay(lastBitmap, frameClock));
                        // A Keep disposal starts the next frame from a copy of this one, so the
                        // stored bitmap is not overwritten; otherwise the next frame is decoded
                        // onto a new bitmap, with no prior frame.
                        lastBitmap = gifFrame.DisposalMethod == SKCodecAnimationDisposalMethod.Keep ? lastBitmap.Copy() : new SKBitmap(new SKImageInfo(codec.Info.Width, codec.Info.Height));
                    }
                    // Frees the spare bitmap made after the last frame, which never received
                    // pixels.
                    lastBitmap.Dispose();

                    return toReturn;
                }
                
                var image = new SKBitmap(new SKImageInfo(codec.Info.Width, codec.Info.Height));
                codec.GetPixels(image.Info, image.GetPixels());
                // With a limit of 2048, a 4000x3000 image scales by 0.512 to 2048x1536, while a
                // 2048x1000 image is kept as is.
                var longEdge = Math.Max(image.Width, image.Height);

                if (longEdge <= maxPixelDimension)
                {
                    var toReturn = new ImageInfo(bytes);
                    // A still image never finishes, so its finish time is the largest value.
                    toReturn.imageList.Add(new ImageWithDelay(image, TimeSpan.MaxValue));
                    return toReturn;
                }

                var scale = (double)maxPixelDimension / longEdge;
                var newInfo = image.Info;
                newInfo.Width = Convert.ToInt32(scale * image.Width);
                newInfo.Height = Convert.ToInt32(scale * image.Height);

                var resizedBitmap = new SKBitmap(newInfo);
                image.ScalePixels(resizedBitmap, SKFilterQuality.High);

                using var outStream = new MemoryStream();
                using (var managedStream = new SKManagedWStream(outStream))
                {
                    // Re-encodes in the source format, so RawBytes holds the smaller image, not
                    // the original file bytes; a format that cannot be encoded, such as BMP,
                    // keeps the original file bytes.
                    var encoded = resizedBitmap.Encode(managedStream, codec.EncodedFormat, scaledImagedQuality);
                    managedStream.Flush();
                    // Only the full-size decode is freed; the resized bitmap is kept as the frame.
                    image.Dispose();
                    var toReturn = new ImageInfo(encoded ? outStream.ToArray() : bytes);
                    toReturn.imageList.Add(new ImageWithDelay(resizedBitmap, TimeSpan.MaxValue));
                    return toReturn;
                }
            }
        }

        public static async Task<ImageInfo> LoadFileAsync(string filepath, CancellationToken cancellationToken)
        {
            var bytes = await File.ReadAllBytesAsync(filepath, cancellationToken);
            return LoadBytes(bytes, cancellationToken);
        }

        public static ImageInfo LoadFile(string filepath, CancellationToken cancellationToken, int maxPixelDimension = 2048, int scaledImagedQuality = 70)
        {
            var bytes = File.ReadAllBytes(filepath);
            return LoadBytes(bytes, cancellationToken, maxPixelDimension, scaledImagedQuality);
        }

        public static ImageInfo LoadXML(XmlReader reader, CancellationToken cancellationToken)
        {
            using var contentStream = new MemoryStream();
            // Base64 content is decoded in 64 KB chunks until the reader returns 0 at the end of
            // the element.
            var buffer = new byte[64 * 1024];
            int len;
            while ((len = reader.ReadElementContentAsBase64(buffer, 0, buffer.Length)) > 0)
            {
                contentStream.Write(buffer, 0, len);
            }

            var picBytes = contentStream.ToArray();

            // Uses the default 2048 limit, like LoadFileAsync.
            return LoadBytes(picBytes, cancellationToken);
        }

        /// <summary>
        /// Clearing the list makes a later call do nothing, and any exception from freeing bitmaps
        /// is ignored.
        /// </summary>
        public void Dispose()
        {
            try
            {
                foreach (var bitmap in imageList)
                {
                    bitmap.Bitmap.Dispose();
                }
                imageList.Clear();
            }
            catch (Exception)
            {

            }
        }
    }
}
