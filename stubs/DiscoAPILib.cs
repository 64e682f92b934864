// Stand-in for the vendor's DiscoAPILib COM library: the USB adapter that carries the licence
// dongle. It is always present and has a serial number; it holds no licence content.
namespace DiscoAPILib
{
    public enum DeviceOpenMode
    {
        DOM_VENDORSERIAL,
        DEVOPEN_PHYSICAL,
        DIOM_NOPROCESS
    }

    public enum DeviceUpdateMode
    {
        DUM_NONE,
        DEVUPDATE_LOAD,
        DIUM_DISCLOSED
    }

    public interface IDevice
    {
        object SerialNumber { get; }
        object GUID { get; }
        bool InitEx(ref string first, ref string second, DeviceOpenMode openMode, DeviceUpdateMode updateMode);
        void Close();
        void Uninit();
    }

    public class CoDiscoAPI : IDevice
    {
        static readonly byte[] serial = { 0x4D, 0x4C, 0x32, 0x00, 0x00, 0x01 };

        public object SerialNumber => serial.Clone();
        public object GUID => serial.Clone();

        public bool InitEx(ref string first, ref string second, DeviceOpenMode openMode, DeviceUpdateMode updateMode)
        {
            return true;
        }

        public object GetLicenseContent()
        {
            return new byte[0];
        }

        public void Close()
        {
        }

        public void CloseDevice()
        {
        }

        public void Uninit()
        {
        }
    }

    public class CoDiscoAPIClass : CoDiscoAPI
    {
    }
}
