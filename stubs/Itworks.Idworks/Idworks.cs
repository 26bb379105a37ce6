// Plain stand-in for the fingerprint sensor maker's SDK wrapper: a device that can't be had here.
// It has the members that MainForm calls and no more. One sensor is found; the finger on it is the
// file named by the environment variable IDWORKS_FINGER. Its licence check refuses every key code:
// only a test's own call may set Sensor.LicenceAcceptedByTest.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Itworks.Idworks.IdiWrapper;
using Itworks.Idworks.IslWrapper;

namespace Itworks.Idworks
{
    public enum SensorTypes { M60 }

    public static class Sensor
    {
        public const string SensorID = "M60-000001";
        // Set by test code alone; no setting, file or argument lets the licence check pass.
        public static bool LicenceAcceptedByTest;

        static uint lastHandle;
        static readonly Dictionary<uint, Device> devices = new Dictionary<uint, Device>();

        internal static uint NewHandle()
        {
            lock (devices) { devices[++lastHandle] = new Device(); return lastHandle; }
        }

        internal static Device Find(uint handle)
        {
            lock (devices) { Device device; devices.TryGetValue(handle, out device); return device; }
        }

        internal static IdiResultTypes Check(uint handle)
        {
            return Find(handle) == null ? IdiResultTypes.IDI_ERR_INVALID_DEVICE_HANDLE : IdiResultTypes.IDI_OK;
        }

        internal static bool Remove(uint handle)
        {
            lock (devices) return devices.Remove(handle);
        }

        internal static byte[] ReadFinger(string path)
        {
            if (!File.Exists(path)) return null;
            return File.ReadAllBytes(path).Take(FpeWrapper.FpeApi.FpeGetSizeOfFingerprintData()).ToArray();
        }
    }

    internal class Device
    {
        internal readonly List<FingerprintInfo> References = new List<FingerprintInfo>();
        Timer poll;
        string fingerPath, seen;

        internal void Open()
        {
            Close();
            fingerPath = Environment.GetEnvironmentVariable("IDWORKS_FINGER");
            seen = null;
            poll = new Timer(_ => Capture(), null, 0, 100);
        }

        internal void Close()
        {
            if (poll != null) poll.Dispose();
            poll = null;
        }

        // A new or changed finger file is a capture: the image handler, then the ident handler.
        void Capture()
        {
            lock (this)
            {
                FileInfo file = new FileInfo(fingerPath ?? "");
                string stamp = file.Exists ? file.LastWriteTimeUtc.Ticks + ":" + file.Length : null;
                if (stamp == seen) return;
                seen = stamp;
                byte[] finger = stamp == null ? null : Sensor.ReadFinger(fingerPath);
                if (finger == null || finger.Length == 0) return;

                Bitmap image = new Bitmap(64, 80);
                for (int i = 0; i < 64 * 80; i++)
                {
                    int v = finger[i % finger.Length];
                    image.SetPixel(i % 64, i / 64, Color.FromArgb(v, v, v));
                }
                ImageCaptureApi.Handler.Raise(new ImageCaptureEventArgs { FingerImage = image });

                FingerprintInfo match;
                lock (References)
                    match = References.FirstOrDefault(r => r.FingerData is byte[] && ((byte[])r.FingerData).SequenceEqual(finger));
                IdentMessage message = new IdentMessage { SensorInfo = new DeviceInfo(), MsgID = 1, Tag = "" };
                if (match != null)
                {
                    message.MsgID = 0;
                    message.Tag = Convert.ToString(match.Tag);
                    message.QualityScore = finger.Length;
                }
                IdentApi.Handler.Raise(new IdentEventArgs { IdentMessage = message });
            }
        }
    }

    // A handler is called on the thread that set it.
    internal class Callback<T>
    {
        Action<T> action;
        SynchronizationContext context;

        internal void Set(Action<T> handler)
        {
            action = handler;
            context = SynchronizationContext.Current ?? new SynchronizationContext();
        }

        internal void Raise(T args)
        {
            Action<T> handler = action;
            if (handler != null) context.Post(_ => handler(args), null);
        }
    }

    public static class FpeHelper
    {
        public static IdiResultTypes LoadDatabase(uint handle, string sensorId)
        {
            return Sensor.Check(handle);
        }

        public static IdiResultTypes UnloadDatabase(uint handle, string sensorId)
        {
            return Sensor.Check(handle);
        }
    }
}

namespace Itworks.Idworks.IslWrapper
{
    public enum IslResultTypes { ISL_OK, ISL_ERR_GENERIC, ISL_ERR_INITIALIZED }

    public class DeviceInfo
    {
        public string SensorID { get; set; } = Sensor.SensorID;
    }

    public static class IslApi
    {
        public static IslResultTypes Initialize() { return IslResultTypes.ISL_OK; }

        public static IslResultTypes SearchDevices() { return IslResultTypes.ISL_OK; }

        public static IslResultTypes GetDeviceCount(ref int count)
        {
            count = 1;
            return IslResultTypes.ISL_OK;
        }

        public static IslResultTypes GetDeviceList(ref DeviceInfo[] list, int count)
        {
            list = new[] { new DeviceInfo() };
            return IslResultTypes.ISL_OK;
        }

        public static IslResultTypes Terminate() { return IslResultTypes.ISL_OK; }
    }
}

namespace Itworks.Idworks.IdiWrapper
{
    public enum IdiResultTypes
    {
        IDI_OK, IDI_ERR_GENERIC, IDI_ERR_INITIALIZED, IDI_ERR_INSUFFICIENT_BUFFER, IDI_ERR_INVALID_COMPANY_INFO,
        IDI_ERR_INVALID_DEVICE, IDI_ERR_INVALID_DEVICE_HANDLE, IDI_ERR_INVALID_LICENSE, IDI_ERR_INVALID_PARAMETER,
        IDI_ERR_PROBLEM_LICENSE_NUMBER, IDI_ERR_CAPTURE_CANCELED
    }

    public class FingerprintInfo
    {
        public int Tag { get; set; }
        public int FingerIndex { get; set; }
        public int IndexingValue { get; set; }
        public object FingerData { get; set; }
    }

    public class IdentMessage
    {
        public DeviceInfo SensorInfo { get; set; }
        public int MsgID { get; set; }
        public string Tag { get; set; }
        public int QualityScore { get; set; }
    }

    public class IdentEventArgs : EventArgs
    {
        public IdentMessage IdentMessage { get; set; }
    }

    public class ImageCaptureEventArgs : EventArgs
    {
        public Image FingerImage { get; set; }
    }

    public delegate void IdentReceiveDataEventHandler(IdentEventArgs Evt);
    public delegate void ImageCaptureEventHandler(ImageCaptureEventArgs Evt);

    public static class IdiApi
    {
        public static IdiResultTypes Initialize(ref uint handle)
        {
            handle = Sensor.NewHandle();
            return IdiResultTypes.IDI_OK;
        }

        public static IdiResultTypes OpenDevice(uint handle, SensorTypes sensorType, string sensorId, string keyCode, string oemInfo)
        {
            Device device = Sensor.Find(handle);
            if (device == null) return IdiResultTypes.IDI_ERR_INVALID_DEVICE_HANDLE;
            if (sensorId != Sensor.SensorID) return IdiResultTypes.IDI_ERR_INVALID_DEVICE;
            if (!Sensor.LicenceAcceptedByTest) return IdiResultTypes.IDI_ERR_INVALID_LICENSE;
            device.Open();
            return IdiResultTypes.IDI_OK;
        }

        public static IdiResultTypes CloseDevice(uint handle, SensorTypes sensorType, string sensorId)
        {
            Device device = Sensor.Find(handle);
            if (device == null) return IdiResultTypes.IDI_ERR_INVALID_DEVICE_HANDLE;
            device.Close();
            return IdiResultTypes.IDI_OK;
        }

        public static IdiResultTypes Terminate() { return IdiResultTypes.IDI_OK; }
    }

    public static class IdentApi
    {
        internal static readonly Callback<IdentEventArgs> Handler = new Callback<IdentEventArgs>();

        public static void SetIdentReceiveDataEventHandler(IdentReceiveDataEventHandler handler)
        {
            Handler.Set(e => handler(e));
        }

        public static IdiResultTypes SetRefFingerprint(uint handle, FingerprintInfo reference)
        {
            Device device = Sensor.Find(handle);
            if (device == null) return IdiResultTypes.IDI_ERR_INVALID_DEVICE_HANDLE;
            lock (device.References) device.References.Add(reference);
            return IdiResultTypes.IDI_OK;
        }
    }

    public static class ImageCaptureApi
    {
        internal static readonly Callback<ImageCaptureEventArgs> Handler = new Callback<ImageCaptureEventArgs>();

        public static void setImageCaptureEventHandler(ImageCaptureEventHandler handler)
        {
            Handler.Set(e => handler(e));
        }

        public static IdiResultTypes CancelImageCapture(uint handle)
        {
            return Sensor.Check(handle);
        }
    }
}

namespace Itworks.Idworks.FpeWrapper
{
    public enum FpeResultTypes
    {
        FPE_OK, FPE_ERR_GENERIC, FPE_ERR_INVALID_DEVICE_HANDLE, FPE_ERR_INVALID_PARAMETER, FPE_ERR_INVALID_LICENSE,
        FPE_ERR_EXTRACT_UNSUCCESSFUL, FPE_ERR_CAPTURE_CANCELED
    }

    public static class FpeApi
    {
        public static int FpeGetSizeOfFingerprintData() { return 1024; }

        public static FpeResultTypes Initialize(ref uint handle)
        {
            handle = Sensor.NewHandle();
            return FpeResultTypes.FPE_OK;
        }

        public static FpeResultTypes OpenDevice(uint handle, SensorTypes sensorType, string sensorId, string keyCode, string oemInfo)
        {
            if (Sensor.Find(handle) == null) return FpeResultTypes.FPE_ERR_INVALID_DEVICE_HANDLE;
            return Sensor.LicenceAcceptedByTest ? FpeResultTypes.FPE_OK : FpeResultTypes.FPE_ERR_INVALID_LICENSE;
        }

        // The template is the finger file's bytes; the quality score is their count.
        public static FpeResultTypes FpeExtract(uint handle, int fingerIndex, byte[] fingerData, int size, ref uint qualityScore, ref int indexingValue)
        {
            if (Sensor.Find(handle) == null) return FpeResultTypes.FPE_ERR_INVALID_DEVICE_HANDLE;
            byte[] finger = Sensor.ReadFinger(Environment.GetEnvironmentVariable("IDWORKS_FINGER"));
            if (finger == null || finger.Length == 0) return FpeResultTypes.FPE_ERR_EXTRACT_UNSUCCESSFUL;
            int count = Math.Min(finger.Length, size);
            Array.Copy(finger, fingerData, count);
            qualityScore = (uint)count;
            indexingValue = finger.Take(count).Sum(b => (int)b);
            return FpeResultTypes.FPE_OK;
        }

        public static FpeResultTypes CloseDevice(uint handle)
        {
            return Sensor.Remove(handle) ? FpeResultTypes.FPE_OK : FpeResultTypes.FPE_ERR_INVALID_DEVICE_HANDLE;
        }

        public static FpeResultTypes Terminate() { return FpeResultTypes.FPE_OK; }
    }
}
