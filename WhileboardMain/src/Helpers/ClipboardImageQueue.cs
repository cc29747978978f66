/*
 * Turns clipboard images into base64 data URIs on one background worker thread. Callers enqueue
 * either a frozen BitmapSource or a list of file paths together with a callback. The first Enqueue
 * starts the worker, and every Enqueue signals an AutoResetEvent that the worker waits on whenever
 * the queue is empty. For each item the worker picks the first picture file or takes the bitmap
 * itself. A GIF is passed through untouched if it is small enough. Anything else is shrunk so its
 * longer side is at most MAX_SIZE, encoded to a temp file and read back as a data URI. The
 * callbacks run on the worker thread, and each item is disposed after processing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SinSam.Lib.WPF.Helpers;

namespace WhileboardMain.Helpers
{
    internal static class ClipboardImageQueue
    {
        /// <summary>
        /// Upper bound in pixels for the longer side of a re-encoded image.
        /// </summary>
        private const int MAX_SIZE = 1024;

        private static object m_Lock = new object();

        private static readonly ConcurrentQueue<ClipboardImageInfo> m_Stacks = new ConcurrentQueue<ClipboardImageInfo>();

        private static AutoResetEvent m_AutoEvent;

        private static Thread m_Thread;

        internal static int Count { get { return m_Stacks.Count; } }

        /// <summary>
        /// Endless worker loop. Exceptions are swallowed so one bad item never stops the thread,
        /// and finally disposes every dequeued item even when processing fails.
        /// </summary>
        private static void Run()
        {
            ClipboardImageInfo imgInfo = null;
            while (true)
            {
                imgInfo = null;
                try
                {
                    m_Stacks.TryDequeue(out imgInfo);
                    if(imgInfo != null)
                    {
                        // The "N" format gives 32 hex digits with no hyphens and no extension; the
                        // file only lives until the callback has received its string.
                        string tempFile = Path.Combine(LibHelper.CachedDirectory, Guid.NewGuid().ToString("N"));
                        Bitmap2Base64(imgInfo, tempFile);
                        LibHelper.DeleteFile(tempFile);
                    }

                    // An Enqueue that lands between this check and WaitOne is not missed, because
                    // AutoResetEvent stays signaled until a wait consumes it.
                    if(m_Stacks.Count <= 0)
                    {
                        m_AutoEvent.WaitOne();
                    }
                }
                catch { }
                finally
                {
                    imgInfo?.Dispose();
                }
            }
        }

        /// <summary>
        /// Walks the paths in order and stops at the first picture file whose format is recognized.
        /// A GIF sets fileName and format "gif" and returns null, so it is never decoded. A PNG is
        /// labeled "png" and any other recognized format "jpeg". The image is decoded from a
        /// FileStream that stays open, because CacheOption.None reads pixels lazily. That stream is
        /// closed later by ClipboardImageInfo.DisposeBitmapImage.
        /// </summary>
        private static BitmapSource TryGetBitmapSource(ClipboardImageInfo info, ref string format, ref string fileName)
        {
            FileStream stream = null;
            try
            {
                foreach (var myFileName in info.stringCollection)
                {
                    if (IsPictureFile(myFileName))
                    {
                        var imageFormat = LibHelper.GetImageFormat(myFileName);
                        if (imageFormat != null)
                        {
                            if (imageFormat == ImageFormat.Gif)
                            {
                                fileName = myFileName;
                                format = "gif";
                                return null;
                            }
                            else
                            {
                                format = imageFormat == ImageFormat.Png ? "png" : "jpeg";
                                var bitmap = new BitmapImage()
                                {
                                    CacheOption = BitmapCacheOption.None
                                };
                                bitmap.BeginInit();
                                // FileShare.Delete lets the source file be deleted or moved while
                                // this stream still holds it open.
                                bitmap.StreamSource = stream = new FileStream(myFileName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
                                bitmap.EndInit();
                                fileName = myFileName;
                                return bitmap;
                            }
                        }
                    }
                }
                return null;
            }
            catch(Exception)
            {
                // A file that fails to decode gives no bitmap, so its stream is closed here.
                stream?.Dispose();
                return null;
            }
        }

        /// <summary>
        /// Compares extensions case-insensitively, so "photo.JPG" passes and a path without an
        /// extension fails.
        /// </summary>
        private static bool IsPictureFile(string path)
        {
            string ext = Path.GetExtension(path);
            return
                string.Equals(ext, ".png", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(ext, ".jpg", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(ext, ".jpeg", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(ext, ".gif", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(ext, ".bmp", StringComparison.OrdinalIgnoreCase);
        }

        internal static long GetGifMaxLength()
        {
            // 3 * 1024 * 1024 = 3145728 bytes.
            return 3 * 1024 * 1024;
        }

        private static bool CheckGifFile(ClipboardImageInfo info, string fileName)
        {
            FileInfo fileInfo = new FileInfo(fileName);
            long maxSize = GetGifMaxLength();
            // Only files strictly larger than the limit are rejected; a file of exactly 3145728
            // bytes is accepted.
            if(fileInfo.Length > maxSize)
            {
                // Shows the limit in KB for the tip: 3145728 / 1024 prints as "3072.00". The
                // bracketed font tags are markup kept inside the tip text.
                info.tipCallBack?.Invoke("不能发送超过[font color=#0084FF]" + ((double)maxSize / 1024).ToString("0.00") + "Kb[/font]大小的[font color=#0084FF]GIF[/font]图片");
                return false;
            }
            return true;
        }

        /// <summary>
        /// For a path list, the bitmap comes from TryGetBitmapSource and is stored on the item. For
        /// a bitmap enqueued directly it is already there and the format stays "jpeg". If no path
        /// yields a picture, the method returns without calling the callback.
        /// </summary>
        private static void Bitmap2Base64(ClipboardImageInfo info, string tempFile)
        {
            string format = "jpeg";
            if(info.stringCollection != null)
            {
                string fileName = "";
                var bitmapSource = TryGetBitmapSource(info, ref format, ref fileName);
                // A GIF skips resizing and re-encoding; it is converted straight from the original
                // file, or reported through tipCallBack if too large.
                if (format == "gif")
                {
                    if (CheckGifFile(info, fileName))
                    {
                        info.callBack?.Invoke(ImgToBase64(fileName, format));
                    }
                    return;
                }
                if (bitmapSource == null)
                {
                    return;
                }
                else
                {
                    // The item holds the loaded bitmap until it is disposed, so it is still there
                    // when read again just below.
                    info.bitmapSourceReference = new WeakReference<BitmapSource>(bitmapSource);
                    info.heldBitmapSource = bitmapSource;
                }
            }

            // 缩小图片提高效率
            BitmapSource source = info.BitmapSource;
            if (source == null) return;
            TransformedBitmap transformedBitmap = null;
            int setWidth = 0;
            double scale = 1;
                // The longer side is capped. For example, 3000x2000 gives setWidth 1024 and scale
                // 1024/3000 ≈ 0.341, which yields 1024x683. A portrait 800x1200 scales by
                // 1024/1200 ≈ 0.853 to 683x1024. Square images take the height branch, and images
                // already within 1024 get no transform.
                if (source.PixelWidth > source.PixelHeight)
                {
                    setWidth = Math.Min(source.PixelWidth, MAX_SIZE);
                    if (setWidth < source.PixelWidth)
                    {
                        transformedBitmap = new TransformedBitmap();
                        scale = setWidth * 1.0 / source.PixelWidth;
                    }
                }
                else
                {
                    setWidth = Math.Min(source.PixelHeight, MAX_SIZE);
                    if (setWidth < source.PixelHeight)
                    {
                        transformedBitmap = new TransformedBitmap();
                        scale = setWidth * 1.0 / source.PixelHeight;
                    }
                }
                if (transformedBitmap != null)
                {
                    transformedBitmap.BeginInit();
                    transformedBitmap.Source = source;
                    transformedBitmap.Transform = new ScaleTransform() { ScaleX = scale, ScaleY = scale };
                    transformedBitmap.EndInit();
                }

            BitmapEncoder encoder = null;
            var bitmapFrame = BitmapFrame.Create(transformedBitmap != null ? transformedBitmap : source);
            if ("jpeg" == format)
            {
                // QualityLevel 100 is the top JPEG quality, so the only size reduction comes from
                // the scaling above.
                encoder = new JpegBitmapEncoder()
                {
                    QualityLevel = 100
                };
                encoder.Frames.Add(bitmapFrame);
            }
            else if ("png" == format)
            {
                encoder = new PngBitmapEncoder();
                encoder.Frames.Add(bitmapFrame);
            }
            using(var file = File.OpenWrite(tempFile))
            {
                encoder.Save(file);
            }

            // ImgToBase64 decodes the temp file again with GDI+ and re-encodes it in the same
            // format, giving for example "data:image/jpeg;base64,...".
            info.callBack?.Invoke(ImgToBase64(tempFile, format));
        }

        private static string ImgToBase64(string ImageFileName, string format)
        {
            using (Bitmap bitmap = new Bitmap(ImageFileName))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    if(format == "png")
                    {
                        bitmap.Save(ms, ImageFormat.Png);
                    }
                    else if(format == "gif")
                    {
                        bitmap.Save(ms, ImageFormat.Gif);
                    }
                    else
                    {
                        bitmap.Save(ms, ImageFormat.Jpeg);
                    }
                    // Save leaves the position at the end, so it is rewound before the whole
                    // buffer is read back.
                    ms.Position = 0;
                    byte[] bytes = new byte[ms.Length];
                    ms.Read(bytes, 0, bytes.Length);
                    return "data:image/" + format + ";base64," + Convert.ToBase64String(bytes);
                }
            }
        }

        /// <summary>
        /// Double-checked lock: the thread and its event are created exactly once, even when
        /// several Enqueue calls race here.
        /// </summary>
        private static void StartThread()
        {
            if (m_Thread == null)
            {
                lock (m_Lock)
                {
                    if (m_Thread == null)
                    {
                        m_Thread = new Thread(Run);
                        m_AutoEvent = new AutoResetEvent(false);
                        m_Thread.Name = "粘贴板图片处理";
                        m_Thread.IsBackground = true;
                        m_Thread.Start();
                    }
                }
            }
        }

        internal static void Enqueue(BitmapSource source, Action<string> callBack)
        {
            if (source == null || callBack == null) return;
            // A frozen bitmap can be read from the worker thread even though it was created on
            // another thread; a bitmap that cannot be frozen is still queued.
            if (source.CanFreeze)
            {
                source.Freeze();
            }
            m_Stacks.Enqueue(new ClipboardImageInfo()
            {
                bitmapSourceReference = new WeakReference<BitmapSource>(source),
                heldBitmapSource = source,
                callBack = callBack
            });
            StartThread();
            m_AutoEvent.Set();
        }

        internal static void Enqueue(StringCollection stringCollection, Action<string> callBack, Action<string> tipCallBack)
        {
            // A null or empty list, or a missing callback, is ignored; tipCallBack may be null and
            // is then never called.
            if (stringCollection == null || stringCollection.Count < 1 || callBack == null) return;
            m_Stacks.Enqueue(new ClipboardImageInfo()
            {
                stringCollection = stringCollection,
                callBack = callBack,
                tipCallBack = tipCallBack
            });
            StartThread();
            m_AutoEvent.Set();
        }

        /// <summary>
        /// One queued work item. It carries either a bitmap or a path list, plus the callbacks that
        /// receive the resulting data URI or a tip message.
        /// </summary>
        internal class ClipboardImageInfo
        {
            internal WeakReference<BitmapSource> bitmapSourceReference { get; set; }
            /// <summary>
            /// Keeps the bitmap from being collected before the worker thread has read it.
            /// </summary>
            internal BitmapSource heldBitmapSource;
            internal Action<string> callBack;
            internal Action<string> tipCallBack;
            internal StringCollection stringCollection;
            /// <summary>
            /// Reads through the weak reference; while heldBitmapSource is set the target cannot be
            /// collected.
            /// </summary>
            internal BitmapSource BitmapSource
            {
                get
                {
                    if (bitmapSourceReference != null && bitmapSourceReference.TryGetTarget(out BitmapSource bitmapSource))
                    {
                        return bitmapSource;
                    }
                    return null;
                }
            }

            /// <summary>
            /// Releases everything the item refers to and swallows any error. Clearing
            /// stringCollection empties the same collection object the caller passed to Enqueue.
            /// </summary>
            internal void Dispose()
            {
                try
                {
                    DisposeBitmapImage();
                    if (bitmapSourceReference != null)
                    {
                        bitmapSourceReference.SetTarget(null);
                    }
                    bitmapSourceReference = null;
                    heldBitmapSource = null;
                    if (stringCollection != null)
                    {
                        stringCollection.Clear();
                    }
                    stringCollection = null;
                    callBack = null;
                    tipCallBack = null;
                }
                catch { }
            }

            private void DisposeBitmapImage()
            {
                try
                {
                    // Only a BitmapImage built on a stream has anything to close here, as in the
                    // file-path case where TryGetBitmapSource opened the FileStream.
                    if (BitmapSource is BitmapImage bmp)
                    {
                        bmp.StreamSource?.Dispose();
                    }
                }
                catch { }
            }
        }
    }
}
