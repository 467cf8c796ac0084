/*
 * Drives one laboratory module over an acquisition channel and exposes connect, read, write and
 * teardown as overrides of the server base class. Connect chooses by module type. For the 9063 and
 * the 8960 it opens an AcqWrapped channel with its own timeout, reads a three-word device id and
 * checks each word against a hash, then reads the firmware version; the 9063 also copies 64
 * calibrated values into the base class range arrays. For the 8540 it only creates an LV8540
 * object, whose serial port must be set through SetPortCom8540 before Cmd8540Start is written.
 * WriteAcq maps each command name to an endpoint, to an 8540 call or to nothing, and the 9063
 * timeout is lengthened by the basic settings command and set back by the next successful ReadAcq.
 */
using System;


using System.Security.AccessControl;

namespace RaltaLia.GarmeTec.Acq
{
    /// <summary>
    /// Update the RaltaLia DAC EMS modules using the application DLLs
    /// </summary>
    public class GarmeTecPtsAcq : GarmeTecPtsServer
    {
        /// <summary>
        /// Set by Connect for the 9063 and the 8960 only; for any other module type it stays null,
        /// which is why Dispose checks it.
        /// </summary>
        private RaltaLia.LVEmsDaiComm.AcqWrapped acqWrapped;
        /// <summary>
        /// Created by Connect only for Mod8540; every Cmd8540 command and ReadAcq(byte[]) go
        /// through it.
        /// </summary>
        private LV8540.LV8540 dll8540;

        /// <summary>
        /// The module type from the last Connect call; ReadAcq checks it to decide whether to set
        /// the timeout back.
        /// </summary>
        private LVEmsCommon.LVEmsGlobal.Module module;

        // Validate ID related vars
        private uint[] deviceId = new uint[3];
        /// <summary>
        /// Starts true, so a module type whose case reads no id reports a valid id; Connect sets it
        /// to true again before each check.
        /// </summary>
        private bool deviceIdValid = true;

        // Awake external param vars
        private int firmwareVersion;
        /// <summary>
        /// These three stay zero until Read8960LangAndUnits fills them.
        /// </summary>
        private int language;
        private int units;
        private int nScale;

        /// <summary>
        /// Zero until SetPortCom8540 is called; Cmd8540Start passes whatever value it holds to
        /// Initialize.
        /// </summary>
        private int portCom8540;

        public GarmeTecPtsAcq(LVEmsCommon.LVEmsGlobal.Module moduleType, int moduleIndex)
        {
            // The constructor drops Connect's return value, so the firmware read status is not
            // kept.
            this.Connect(moduleType, moduleIndex);
        }

        /// <summary>
        /// Connect to the module of the given type and read its identification, firmware version and calibration values.
        /// </summary>
        /// <param name="moduleType"></param>
        /// <param name="moduleIndex"></param>
        /// <returns></returns>
        public override int Connect(RaltaLia.GarmeTec.LVEmsCommon.LVEmsGlobal.Module moduleType, int moduleIndex)
        {
            // Holds the 64 calibrated words of the 9063 before they are spread over the base class
            // arrays.
            int[] mData = new int[64];
            // Holds the three check words read after the id; each must equal the hash of the id
            // word in the same position.
            uint[] newId = new uint[3];

            // Stays 0 for every module type except the 9063, where it takes the
            // ReadFirmwareVersion result.
            int retVal = 0;
            // The id is cleared first, so a module type whose case reads no id reports three zeros
            // instead of an earlier module's id.
            deviceId[0] = 0;
            deviceId[1] = 0;
            deviceId[2] = 0;

            this.module = moduleType;
            switch (module)
            {
                // update DAC EMS Module    1 = 4000 ms
                case LVEmsCommon.LVEmsGlobal.Module.MODULE_9063:
                    this.acqWrapped = new RaltaLia.LVEmsDaiComm.AcqWrapped((int)LVEmsCommon.LVEmsGlobal.Module.MODULE_9063, moduleIndex, 4000);

                    // One ReadDeviceId call supplies six words: indices 0 to 2 are the id and 3 to
                    // 5 the matching check words.
                    acqWrapped.ReadDeviceId((Byte)4);
                    for (int i = 0; i < 3; i++)
                    {
                        deviceId[i] = acqWrapped.GetDeviceId(i);
                        newId[i] = acqWrapped.GetDeviceId(i + 3);
                    }
                    // The flag is set again before the loop so an earlier Connect's result cannot
                    // carry over, and any one of the three mismatching words clears it.
                    deviceIdValid = true;
                    for (int j = 0; j < 3; j++)
                    {
                        if (Utils.hash32shiftmult(deviceId[j]) != newId[j])
                            deviceIdValid = false;
                    }

                    // Only this call's result is returned; the id and calibration reads are not
                    // checked.
                    retVal = acqWrapped.ReadFirmwareVersion((byte)5, (byte)16, (byte)129);
                    firmwareVersion = (Int32)acqWrapped.GetFirmwareVersion();
                    acqWrapped.ReadCalibratedValues();
                    for (int i = 0; i < 64; i++)
                    {
                        mData[i] = acqWrapped.GetCalibratedValues(i);
                    }
                    // Words 0 to 31 hold four values per input channel in the order low min, low
                    // max, high min, high max; for example channel 2 takes words 8, 9, 10 and 11.
                    for (int i = 0; i < 8; i++)
                    {
                        inputLowMin[i] = mData[i * 4 + 0];
                        inputLowMax[i] = mData[i * 4 + 1];
                        inputHighMin[i] = mData[i * 4 + 2];
                        inputHighMax[i] = mData[i * 4 + 3];
                    }
                    // Words 32 to 47 hold a min and max pair per analog input; for example channel
                    // 3 takes words 38 and 39.
                    for (int i = 0; i < 8; i++)
                    {
                        inputAIMin[i] = mData[32 + i * 2];
                        inputAIMax[i] = mData[32 + i * 2 + 1];
                    }
                    // Words 48 to 51 hold the min and max pairs of the two analog outputs.
                    for (int i = 0; i < 2; i++)
                    {
                        outputAOMin[i] = mData[48 + i * 2];
                        outputAOMax[i] = mData[48 + i * 2 + 1];
                    }
                    break;

                // update Power Supply Module
                case LVEmsCommon.LVEmsGlobal.Module.LVDAC_8960:
                    // The 8960 channel uses a 1000 ms timeout and reads no calibration values, so
                    // the base class arrays keep their earlier contents.
                    this.acqWrapped = new RaltaLia.LVEmsDaiComm.AcqWrapped((int)LVEmsCommon.LVEmsGlobal.Module.LVDAC_8960, moduleIndex, 1000);

                    acqWrapped.ReadDeviceId((Byte)9);
                    for (int i = 0; i < 3; i++)
                    {
                        deviceId[i] = acqWrapped.GetDeviceId(i);
                        newId[i] = acqWrapped.GetDeviceId(i + 3);
                    }
                    deviceIdValid = true;
                    for (int j = 0; j < 3; j++)
                    {
                        if (Utils.hash32shiftmult(deviceId[j]) != newId[j])
                            deviceIdValid = false;
                    }

                    acqWrapped.ReadFirmwareVersion((byte)3, (byte)2, (byte)131);
                    firmwareVersion = (Int32)acqWrapped.GetFirmwareVersion();
                    break;

                case LVEmsCommon.LVEmsGlobal.Module.Mod8540:
                    // The dynamometer opens no acqWrapped channel here. Only the dll8540 commands
                    // and ReadAcq(byte[]) apply to it, and the serial port is opened later by
                    // Cmd8540Start.
                    dll8540 = new LV8540.LV8540();
                    break;

                // Any other module type creates neither object, so both stay null and Connect
                // returns 0.
                default: break;
            }
            return retVal;
        }

        /// <summary>
        /// Release resources and clean up
        /// </summary>
        public override void Dispose()
        {
            // Either object can be null depending on the module type; for the 8540, Close also
            // runs here if Cmd8540Close has already called it.
            if (dll8540 != null)
                dll8540.Close();
            if (acqWrapped != null)
                acqWrapped.Dispose();
        }

        /// <summary>
        /// Read data from the given end point of the module.
        /// </summary>
        /// <param name="length"></param>
        /// <param name="data"></param>
        /// <param name="endPoint"></param>
        /// <returns></returns>
        public override bool ReadAcq(int length, byte[] data, byte endPoint)
        {
            bool retVal = true;
            // The channel returns 0 on success, and any other code turns into false.
            int acqRetVal = this.acqWrapped.ReadAcq(length, data, endPoint);
            retVal = (acqRetVal == 0);
            
            if (module == LVEmsCommon.LVEmsGlobal.Module.MODULE_9063)
            {
                if (retVal == true)
                {
                    // On the 9063 a successful read restores the 2000 ms timeout, undoing any
                    // longer timeout set by CMD_9063_BASIC_SETTINGS. A failed read leaves the longer
                    // timeout in place.
                    acqWrapped.SetTimeOut(2000);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Dynamometer path. It uses dll8540 only, so Connect must have been called with
        /// Mod8540. Speed and torque are packed into the first four bytes, so data needs
        /// at least length 4. It always reports success.
        /// </summary>
        public override bool ReadAcq(byte[] data)
        {
            double metricTorque = dll8540.Get_TorqueMetricActual();
            int speed = dll8540.Get_Speed();
            // Torque is scaled by 100 and truncated to an int, so 1.25 becomes 125.
            int torque = (int)(metricTorque* 100);            

            // Each value is written high byte first: speed 1800 gives 7 and 8 (7 * 256 + 8), and
            // torque 125 gives 0 and 125. A value above 65535 keeps only its low 16 bits.
            data[0] = (byte)(speed / 256);
            data[1] = (byte)(speed % 256);
            data[2] = (byte)(torque / 256);
            data[3] = (byte)(torque % 256);

            return true;
        }

        /// <summary>
        /// Send the supplied command to the module.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public override bool WriteAcq(LVEmsCommand cmd)
        {
            bool retVal = true;
            float adjusted_delay = 2000;
            int writeAcqRetVal;

            // The command bytes are sent whole, with their length taken from GetLength(0), and the
            // endpoint number passed to acqWrapped.WriteAcq depends on the group the command falls
            // in.
            switch (cmd.name)
            {
                // This group does no I/O at all and always reports success.
                case LVEmsCommon.LVEmsGlobal.Commands.EMS_GBL_CLOSE_LVDAM:
                case LVEmsCommon.LVEmsGlobal.Commands.Cmd8540GetData:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_SEND_METER_FUNC_INPUT_10_TO_10_V:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_SET_MON_A_TO_LED_BAR_HORIZONTAL:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_SET_MON_B_TO_LED_BAR_VERTICAL:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_SET_LED_BAR_COLOR_GREEN:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_SET_LED_BAR_COLOR_ORANGE:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_SET_LED_BAR_COLOR_RED:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_SET_METER_FUNC_INPUT_0_TO_10_V:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_SET_METER_FUNC_INPUT_0_TO_5_V:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_SET_METER_FUNC_INPUT_10_TO_10_V:                
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_SET_CHART_RECORDER_MODE_MONITOR:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_SET_CHART_RECORDER_MODE_DATA_LOGGER:                

                // NO Commands               
                    writeAcqRetVal = 0;
                    break;
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_BASIC_SETTINGS:
                    // The settings go to endpoint 1 first. Byte 5 is the divisor in the timeout
                    // formula, so when it is zero, or when the write fails, the timeout stays as
                    // it was.
                    writeAcqRetVal = this.acqWrapped.WriteAcq(cmd.command, cmd.command.GetLength(0), (byte)1, false);
                    if (cmd.command[5] > 0)
                    {
                        if (writeAcqRetVal == 0)
                        {
                            // Worked case: bytes 0 to 5 of 0, 99, 0, 72, 20, 1 give 20 / 1 * 256 *
                            // 1000 = 5,120,000, then times 100 times 72 divided by 72,000,000 =
                            // 512 ms, and the 2000 ms added below makes a 2512 ms timeout.
                            adjusted_delay = (float)cmd.command[4] / (float)cmd.command[5] * 256 * 1000;
                            adjusted_delay = adjusted_delay * ((cmd.command[0] * 256 + cmd.command[1]) + 1) * (cmd.command[2] * 256 + cmd.command[3]) / (3600 * 20000);
                            adjusted_delay = adjusted_delay + 2000; // adding 2 sec buffer
                            acqWrapped.SetTimeOut((int)adjusted_delay);
                        }
                    }                   
                break;
                // Commands in this group are written to endpoint 1.
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_ACQ_STATE:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_SWITCH_TO_AUTOMATIC:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_START_AUTOMATIC_CNTRL:
                case LVEmsCommon.LVEmsGlobal.Commands.CmdInputRange:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_WATCHDOG:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_ENABLE_8960_DATA:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_ENABLE_8960_SWITCH:
                case LVEmsCommon.LVEmsGlobal.Commands.COM_INIT:               
                case LVEmsCommon.LVEmsGlobal.Commands.COM_8960_LU:
                case LVEmsCommon.LVEmsGlobal.Commands.COM_8960_TRANSFER_LUT:
                case LVEmsCommon.LVEmsGlobal.Commands.COM_8960_TRANSFER_LOOKUP:
                case LVEmsCommon.LVEmsGlobal.Commands.COM_CAL_MB:
                case LVEmsCommon.LVEmsGlobal.Commands.COM_CAL_CD:
                case LVEmsCommon.LVEmsGlobal.Commands.COM_8960_CCAL:
                case LVEmsCommon.LVEmsGlobal.Commands.COM_START:
                case LVEmsCommon.LVEmsGlobal.Commands.COM_RESET:
                case LVEmsCommon.LVEmsGlobal.Commands.COM_OVERWRITE_LUT:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_8960_SET_TQ_MODE:
                    writeAcqRetVal = this.acqWrapped.WriteAcq(cmd.command, cmd.command.GetLength(0), (byte)1, false);
                break;
                // Commands in this group are written to endpoint 2.
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_SCOPE:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_AUTOMATIC_TRIGGERED_ACQ:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_LENGHT_BEFORE_TRIGGER:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_HARMONICS:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_AUTOMATIC_HARMONICS:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_PHASOR_REF:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_PHASOR_DATA:               
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_METERING:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_METERING_LENGHT_BEFORE_TRIGGER:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_SERIES_COMPENSATION:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_ENABLE_8960_SPEED:                
                    writeAcqRetVal = this.acqWrapped.WriteAcq(cmd.command, cmd.command.GetLength(0), (byte)2, false);
                break;
                // Commands in this group are written to endpoint 3.
                case LVEmsCommon.LVEmsGlobal.Commands.AnalogOutputSet:
                case LVEmsCommon.LVEmsGlobal.Commands.SET_INIT_CONTROL:                                
                case LVEmsCommon.LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CONTROL:
                case LVEmsCommon.LVEmsGlobal.Commands.COMMAND_ALL_MODULE_CLOSE:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_CHOPPER:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_PMSM:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_GENERATOR_CNTRL:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_HOME_ENERGY:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_THYRISTOR:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_SVC:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_STAT_COM:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_SYNCHROSCOPE:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_DFIG:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_9063_PWM_RECTIFIER:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_GET_NEW_POINT_COLOR:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_GET_POINT_SHAPE:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_GET_DAC_1_DAC_2:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_SET_DIO_LIMITS_PANEL:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_CONFIGURE_8960:

                case LVEmsCommon.LVEmsGlobal.Commands.CMD_8960_DISPLAY_MSG1:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_8960_DISPLAY_MSG2:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_8960_UNITS:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_8960_GET_ANALOG_IN:
                case LVEmsCommon.LVEmsGlobal.Commands.CMD_8960_NSCALE:
                    writeAcqRetVal = this.acqWrapped.WriteAcq(cmd.command, cmd.command.GetLength(0), (byte)3, false);
                break;
                case LVEmsCommon.LVEmsGlobal.Commands.Cmd8540Start:
                    // Opens the 8540 on the port set by SetPortCom8540, so that setter has to run
                    // first.
                    dll8540.Initialize(portCom8540);
                    
                    writeAcqRetVal = 0;
                 break;                       
                case LVEmsCommon.LVEmsGlobal.Commands.Cmd8540Close:
                    dll8540.Close();

                    writeAcqRetVal = 0;
                 break;
                // The dynamo command calls Set_TorqueMode, and the motor command below calls
                // Set_SpeedMode.
                case LVEmsCommon.LVEmsGlobal.Commands.Cmd8540SetDynamo:
                   dll8540.Set_TorqueMode();
                    
                    writeAcqRetVal = 0;
                 break; 
               case LVEmsCommon.LVEmsGlobal.Commands.Cmd8540SetMotor:
                   dll8540.Set_SpeedMode();
                    
                    writeAcqRetVal = 0;
                 break; 
               case LVEmsCommon.LVEmsGlobal.Commands.Cmd8540StartDynamo:                            
                   dll8540.Start_Torque();
                    
                    writeAcqRetVal = 0;
                 break;
               case LVEmsCommon.LVEmsGlobal.Commands.Cmd8540StartMotorPower:                 
                   dll8540.Start_Speed_Forward();
                    
                    writeAcqRetVal = 0;
                 break;
               case LVEmsCommon.LVEmsGlobal.Commands.Cmd8540StartDynamoMotorPower:          
                   dll8540.Start_Speed_Reverse();
                    
                    writeAcqRetVal = 0;
                 break;                
               case LVEmsCommon.LVEmsGlobal.Commands.Cmd8540StopDynamo:
                   dll8540.Stop_TorqueMode();
                    
                    writeAcqRetVal = 0;
                 break;                
               case LVEmsCommon.LVEmsGlobal.Commands.Cmd8540StopMotorPower:
                   dll8540.Stop_SpeedMode();                   
                    writeAcqRetVal = 0;
                 break;
               case LVEmsCommon.LVEmsGlobal.Commands.Cmd8540SetSpeed:


                    // The speed is taken from the first two command bytes, high byte first: 7 and
                    // 8 give 1800.
                    dll8540.Set_Speed((double)(cmd.command[0] * 256 + cmd.command[1]));
                    
                    writeAcqRetVal = 0;
                 break;
               case LVEmsCommon.LVEmsGlobal.Commands.Cmd8540SetTorque:
                                     
                     // Uses the same two-byte encoding as the speed; the 16-bit value goes to
                     // Set_TorqueMetric as it is, with no scaling.
                     dll8540.Set_TorqueMetric((double)(cmd.command[0] * 256 + cmd.command[1]));
                    
                    writeAcqRetVal = 0;
                 break;
                default:
                    // Any command not listed above gets code 99, so WriteAcq returns false without
                    // touching a device.
                    writeAcqRetVal = 99;
                break;
            }
            // Every branch ends here, and only code 0 counts as success.
            retVal =  (writeAcqRetVal == 0);

            return retVal;
        }
        public void Read8960LangAndUnits()
        {
            // Reads through acqWrapped, so Connect must already have opened a channel; the three
            // values are stored for the Get8960 getters.
            acqWrapped.Read8960LangAndUnits((Byte)12);
            language = acqWrapped.GetLanguage();
            units = acqWrapped.GetUnits();
            nScale = acqWrapped.GetnScale();
        }

        // Getter/Setter
        public bool ValidateDeviceId()
        {
            // Returns the result of the check made during the last Connect; the device is not read
            // again.
            return this.deviceIdValid;
        }
        public uint[] GetDeviceId()
        {
            // Returns the field array itself, so a caller's changes alter it and the next Connect
            // overwrites its contents.
            return this.deviceId;
        }
        public Int32 GetFirmwareVersion()
        {
            // Holds the version from the last Connect that read one, and zero if none has.
            return firmwareVersion;
        }
        public override void GetModuleSerialNumber(ref string sn)
        {
            // Passed straight to the channel opened by Connect.
            acqWrapped.GetModuleSerialNumber(ref sn);
        }
        public Int32 Get8960Language()
        {
            return language;
        }
        public Int32 Get8960Units()
        {
            return units;
        }
        public Int32 Get8960nScale()
        {
            return nScale;
        }
        public void SetPortCom8540(int value)
        {
            // Takes effect only on the next Cmd8540Start, when the value is handed to Initialize.
            portCom8540 = value;        
        }
    }
}
