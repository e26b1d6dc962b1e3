// Stand-in for the vendor's ISP library (NuvoISP.ManagedConductor), which cannot be had: one
// attached device kept in memory, with only the members that MainWindow calls. It writes no real
// device.
using System;

namespace NuvoISP
{
    public class ManagedConductor
    {
        // The device's application id, and the voice loader's (the updater's Config.VC_DeviceId).
        private const uint AppDeviceId = 0x00845A10;
        private const uint VcDeviceId = 0x00845B10;
        private const uint ApromSize = 0x1F000;
        private const uint VcSize = 0x1F000;
        // External flash, with the BM83 area at its end (the updater's Config.ExtFlash_*).
        private const uint ExtFlashSize = 0x400000;
        private const uint BM83StartAddr = 0x300000;
        private const uint FirstPacketSize = 48;
        private const uint PacketSize = 56;

        private readonly byte[] vcFlash = new byte[VcSize];
        private readonly byte[] apromFlash = new byte[ApromSize];
        private readonly byte[] extFlash = new byte[ExtFlashSize];
        private bool portOpen;
        private bool inVoiceLoader;
        private bool errFlag;
        private uint language;

        public bool Open_Port()
        {
            portOpen = true;
            return true;
        }

        public void Close_Port()
        {
            portOpen = false;
        }

        public bool CMD_Connect(uint timeout)
        {
            errFlag = !portOpen;
            return portOpen;
        }

        public void SyncPackno()
        {
            errFlag = !portOpen;
        }

        public uint ReadConfig()
        {
            return inVoiceLoader ? VcDeviceId : AppDeviceId;
        }

        public void RunLDROM_VC()
        {
            inVoiceLoader = true;
        }

        public void RunAPROM()
        {
            inVoiceLoader = false;
        }

        public void UpdateSizeInfo(ref uint apromSize)
        {
            apromSize = inVoiceLoader ? VcSize : ApromSize;
        }

        public void SetLanguage(uint code)
        {
            language = code;
        }

        public uint GetLanguage()
        {
            return language;
        }

        public void UpdateAPROM(uint startAddr, uint fwSize, uint currentAddr, byte[] buf, ref uint len)
        {
            Write(inVoiceLoader ? vcFlash : apromFlash, 0, startAddr, fwSize, currentAddr, buf, ref len);
        }

        public void UpdateExtFlash(uint startAddr, uint fwSize, uint currentAddr, byte[] buf, ref uint len)
        {
            Write(extFlash, 0, startAddr, fwSize, currentAddr, buf, ref len);
        }

        public void UpdateBM83(uint startAddr, uint fwSize, uint currentAddr, byte[] buf, ref uint len)
        {
            Write(extFlash, BM83StartAddr, startAddr, fwSize, currentAddr, buf, ref len);
        }

        public bool GetErrFlag()
        {
            return errFlag;
        }

        /// <summary>
        /// Stores one packet of an image at currentAddr: 48 bytes in the first packet of the image,
        /// then up to 56. len gives back how many bytes were taken; a packet outside the open port
        /// or the area sets the error flag.
        /// </summary>
        private void Write(byte[] flash, uint areaStart, uint startAddr, uint fwSize, uint currentAddr, byte[] buf, ref uint len)
        {
            uint written = currentAddr - startAddr;
            uint take = Math.Min(currentAddr == startAddr ? FirstPacketSize : PacketSize, fwSize - written);
            errFlag = !portOpen || currentAddr < areaStart || currentAddr + take > flash.Length;
            if (errFlag)
            {
                len = 0;
                return;
            }
            Array.Copy(buf, 0, flash, currentAddr, take);
            len = take;
        }
    }
}
