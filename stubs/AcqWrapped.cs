// Stand-in for RaltaLia.LVEmsDaiComm.AcqWrapped, the USB driver of the 9063 and 8960 modules (a
// device that this repository cannot have). It holds one module of each type at member index 0.
// It makes no key: the companion words of its device id are 0, which is not the hash of any id
// word it reports, so the device-id check refuses it, and GetFunctionality hands back keys that
// unlock nothing.
using System;
using System.Collections.Generic;
using RaltaLia.GarmeTec.LVEmsCommon;

namespace RaltaLia.LVEmsDaiComm
{
    /// <summary>
    /// One open handle on a module of the given type and member index. Only the 9063 and the 8960
    /// at member index 0 are present; every other handle reports failure.
    /// </summary>
    public class AcqWrapped
    {
        /// <summary>
        /// Firmware version reported by a present module.
        /// </summary>
        private const int MODULE_FIRMWARE_VERSION = 100;

        /// <summary>
        /// Length of the driver's serial number field; the serial is padded with NULs to it.
        /// </summary>
        private const int SERIAL_FIELD_LENGTH = 16;

        private bool present;

        // Last bytes written on each channel (1, 2, 3), answered by reads on endpoint 0x80 + channel.
        private Dictionary<int, byte[]> written = new Dictionary<int, byte[]>();

        // Values the module holds, copied into the read values below by the Read... calls.
        private uint[] moduleDeviceId = new uint[6];
        private int[] moduleCalibration = new int[64];
        private string moduleSerialNumber = "";

        private uint[] deviceId = new uint[6];
        private int[] calibratedValues = new int[64];
        private int firmwareVersion;
        private int language;
        private int units;
        private int nScale;

        public AcqWrapped(int moduleType, int memberIndex, int timeout)
        {
            this.present = (memberIndex == 0) &&
                (moduleType == (int)LVEmsGlobal.Module.MODULE_9063 || moduleType == (int)LVEmsGlobal.Module.LVDAC_8960);

            if (this.present)
            {
                // Serial: the type code followed by the one-based member number, e.g. 100001.
                uint serial = (uint)(moduleType * 100000 + memberIndex + 1);
                this.moduleSerialNumber = serial.ToString();

                // Id words 0-2 name the module; words 3-5 are their companions, left at 0.
                this.moduleDeviceId[0] = (uint)moduleType;
                this.moduleDeviceId[1] = (uint)memberIndex;
                this.moduleDeviceId[2] = serial;

                // Calibration block: four words per input (low min, low max, high min, high max),
                // then AI min/max pairs (32-47), then AO min/max pairs (48-51). The 12-bit span
                // of the converters.
                for (int i = 0; i < 8; i++)
                {
                    this.moduleCalibration[i * 4 + 0] = 0x0000;
                    this.moduleCalibration[i * 4 + 1] = 0x0FFE;
                    this.moduleCalibration[i * 4 + 2] = 0x0000;
                    this.moduleCalibration[i * 4 + 3] = 0x0FFE;
                    this.moduleCalibration[32 + i * 2] = 0x0000;
                    this.moduleCalibration[32 + i * 2 + 1] = 0x0FFE;
                }
                for (int i = 0; i < 2; i++)
                {
                    this.moduleCalibration[48 + i * 2] = 0x0000;
                    this.moduleCalibration[48 + i * 2 + 1] = 0x0FFF;
                }
            }
        }

        /// <summary>
        /// Closes the handle; the bytes written through it are dropped.
        /// </summary>
        public void Dispose()
        {
            this.written.Clear();
        }

        /// <summary>
        /// True only for a present module.
        /// </summary>
        public bool GetModuleValid()
        {
            return this.present;
        }

        /// <summary>
        /// The stand-in answers at once, so the read timeout has no effect.
        /// </summary>
        public void SetTimeOut(int timeout)
        {
        }

        /// <summary>
        /// Stores the first length bytes of data as the last write on the channel. Returns 0 on
        /// success, -1 when no module is present.
        /// </summary>
        public int WriteAcq(byte[] data, int length, byte endPoint, bool flag)
        {
            if (!this.present)
                return -1;
            byte[] copy = new byte[length];
            Array.Copy(data, copy, length);
            this.written[endPoint] = copy;
            return 0;
        }

        /// <summary>
        /// Answers a read on endpoint 0x80 + n with the bytes last written on channel n, zeros
        /// past their end or when nothing was written. Returns 0 on success, -1 when no module is
        /// present.
        /// </summary>
        public int ReadAcq(int length, byte[] data, byte endPoint)
        {
            if (!this.present)
                return -1;
            byte[] stored;
            this.written.TryGetValue(endPoint & 0x7F, out stored);
            for (int i = 0; i < length; i++)
            {
                data[i] = (stored != null && i < stored.Length) ? stored[i] : (byte)0;
            }
            return 0;
        }

        /// <summary>
        /// Reads the six device-id words (three id words, then their companions).
        /// </summary>
        public void ReadDeviceId(byte length)
        {
            if (this.present)
                Array.Copy(this.moduleDeviceId, this.deviceId, this.deviceId.Length);
        }

        public uint GetDeviceId(int index)
        {
            return this.deviceId[index];
        }

        /// <summary>
        /// Reads the firmware version. Returns 0 on success, -1 when no module is present (the
        /// version then stays 0).
        /// </summary>
        public int ReadFirmwareVersion(byte a, byte b, byte c)
        {
            if (!this.present)
                return -1;
            this.firmwareVersion = MODULE_FIRMWARE_VERSION;
            return 0;
        }

        public int GetFirmwareVersion()
        {
            return this.firmwareVersion;
        }

        /// <summary>
        /// Reads the 64 calibration words.
        /// </summary>
        public void ReadCalibratedValues()
        {
            if (this.present)
                Array.Copy(this.moduleCalibration, this.calibratedValues, this.calibratedValues.Length);
        }

        public int GetCalibratedValues(int index)
        {
            return this.calibratedValues[index];
        }

        /// <summary>
        /// Reads the language, units and scale of the 8960. The stand-in has no front panel, so
        /// they stay at their power-up value 0.
        /// </summary>
        public void Read8960LangAndUnits(byte length)
        {
            this.language = 0;
            this.units = 0;
            this.nScale = 0;
        }

        public int GetLanguage()
        {
            return this.language;
        }

        public int GetUnits()
        {
            return this.units;
        }

        public int GetnScale()
        {
            return this.nScale;
        }

        /// <summary>
        /// The serial as the driver hands it: its fixed-length field, padded with NULs. Empty when
        /// no module is present.
        /// </summary>
        public void GetModuleSerialNumber(ref string serialNumber)
        {
            serialNumber = this.present ? this.moduleSerialNumber.PadRight(SERIAL_FIELD_LENGTH, '\0') : "";
        }

        /// <summary>
        /// Reads the module's 32 keys. For a present module it returns true and the keys are all
        /// 0, which unlock nothing; for an absent one it returns false.
        /// </summary>
        public bool GetFunctionality(uint[] keys, int keysCommand)
        {
            if (!this.present)
                return false;
            Array.Clear(keys, 0, keys.Length);
            return true;
        }
    }
}
