/*
 * Keeps local settings for two analog output channels and packs them into an 11-byte
 * AnalogOutputSet command for module 9063. The setters validate the channel index and clamp or
 * check values, but only store them. UpdateAnalogOutputs must be called afterwards to build and
 * queue the frame. UpdateRange and UpdateEncoderPPR queue relay-table and encoder commands through
 * builders of the base controller.
 */
using System;

using RaltaLia.GarmeTec.LVEmsCommon;
using RaltaLia.Settings;

namespace RaltaLia.GarmeTec.Acq
{
    public class LVOutputController : LVEmsInstrumentController
    {
        #region fields

        /// <summary>
        /// Every array has two entries, one per channel; index 0 and index 1 are the only valid
        /// channel indexes.
        /// </summary>
        private LVEmsAnalogOutput.FunctionType[] analogOutputFunction = new LVEmsAnalogOutput.FunctionType[2];
        private int[] analogOutputValue = new int[2];
        private LVEmsAnalogOutput.Waveform[] analogOutputWaveform = new LVEmsAnalogOutput.Waveform[2];
        private float[] analogOutputFrequency = new float[2];
        private float[] analogOutputAmplitude = new float[2];
        private StartStopStatus[] analogOutputStartStop = new StartStopStatus[2];

        /// <summary>
        /// Amplitude is clamped to ±10 and frequency to 0 to 100 by their setters.
        /// </summary>
        private const int ANALOG_OUTPUT_AMPLITUDE_LIMIT = 10;
        private const int ANALOG_OUTPUT_FREQUENCY_LIMIT = 100;

        #endregion

        #region contructors

        /// <summary>
        /// Both channels start as DC sine outputs at 60 with zero amplitude, and their start state
        /// is Initialized.
        /// </summary>
        public LVOutputController(LVAcqEmsDaiDataReceiver dr)
        {
            instrument = LVEmsGlobal.Instrument.AnalogOutput;
            dataReceiver = dr;
            analogOutputFunction[0] = LVEmsAnalogOutput.FunctionType.DC;
            analogOutputFunction[1] = LVEmsAnalogOutput.FunctionType.DC;
            analogOutputWaveform[0] = LVEmsAnalogOutput.Waveform.Sine;
            analogOutputWaveform[1] = LVEmsAnalogOutput.Waveform.Sine;
            analogOutputFrequency[0] = 60;
            analogOutputFrequency[1] = 60;
            analogOutputAmplitude[0] = 0;
            analogOutputAmplitude[1] = 0;
            analogOutputStartStop[0] = StartStopStatus.Initialized;
            analogOutputStartStop[1] = StartStopStatus.Initialized;
        }

        /// <summary>
        /// Leaves no receiver, so the Update methods cannot queue commands. BuildAnalogOutputTable
        /// still works.
        /// </summary>
        public LVOutputController()
        {
            instrument = LVEmsGlobal.Instrument.AnalogOutput;
            dataReceiver = null;
            analogOutputFunction[0] = LVEmsAnalogOutput.FunctionType.DC;
            analogOutputFunction[1] = LVEmsAnalogOutput.FunctionType.DC;
            analogOutputWaveform[0] = LVEmsAnalogOutput.Waveform.Sine;
            analogOutputWaveform[1] = LVEmsAnalogOutput.Waveform.Sine;
            analogOutputFrequency[0] = 60;
            analogOutputFrequency[1] = 60;
            analogOutputAmplitude[0] = 0;
            analogOutputAmplitude[1] = 0;
            analogOutputStartStop[0] = StartStopStatus.Initialized;
            analogOutputStartStop[1] = StartStopStatus.Initialized;
        }

        #endregion

        #region properties

        #endregion

        #region members

        /// <summary>
        /// The raw value is not range-checked here. BuildAnalogOutputTable keeps its low byte and
        /// adds its high byte to a channel marker.
        /// </summary>
        public bool SetAnalogOutputValue(int index, int value)
        {
            if (index < 0 || index >= analogOutputValue.Length)
                return false;

            analogOutputValue[index] = value;

            return true;
        }
        public bool SetAnalogOutputFunction(int index, LVEmsAnalogOutput.FunctionType value)
        {
            if (index < 0 || index >= analogOutputFunction.Length)
                return false;

            // Accepts only values from 0 to the member count minus 1; any other cast value returns
            // false and leaves the stored function unchanged.
            if ((int)value < 0 || (int)value >= Enum.GetValues(typeof(LVEmsAnalogOutput.FunctionType)).Length)
                return false;

            analogOutputFunction[index] = value;

            return true;
        }
        public bool SetAnalogOutputWaveform(int index, LVEmsAnalogOutput.Waveform value)
        {
            if (index < 0 || index >= analogOutputWaveform.Length)
                return false;

            // Unlike the function and start/stop setters, the waveform is stored without an enum
            // range check.
            analogOutputWaveform[index] = value;

            return true;
        }
        public bool SetAnalogOuputFrequency(int index, float value)
        {
            if (index < 0 || index >= analogOutputFrequency.Length)
                return false;

            // Values are clamped, not rejected. For example, 150 is stored as 100 and -5 as 0; the
            // call still returns true.
            if (value > ANALOG_OUTPUT_FREQUENCY_LIMIT)
                analogOutputFrequency[index] = ANALOG_OUTPUT_FREQUENCY_LIMIT;
            else if (value < 0)
                analogOutputFrequency[index] = 0;
            else
                analogOutputFrequency[index] = value;

            return true;
        }
        public bool SetAnalogOuputAmplitude(int index, float value)
        {
            if (index < 0 || index >= analogOutputAmplitude.Length)
                return false;

            // For example, 12.5 is stored as 10 and -12 as -10.
            if (value > ANALOG_OUTPUT_AMPLITUDE_LIMIT)
                analogOutputAmplitude[index] = ANALOG_OUTPUT_AMPLITUDE_LIMIT;
            else if (value < -ANALOG_OUTPUT_AMPLITUDE_LIMIT)
                analogOutputAmplitude[index] = -ANALOG_OUTPUT_AMPLITUDE_LIMIT;
            else
                analogOutputAmplitude[index] = value;

            return true;
        }
        public bool SetAnalogOutputStartStop(int index, StartStopStatus value)
        {
            if (index < 0 || index >= analogOutputStartStop.Length)
                return false;

            if ((int)value < 0 || (int)value >= Enum.GetValues(typeof(StartStopStatus)).Length)
                return false;

            analogOutputStartStop[index] = value;

            return true;
        }

        /// <summary>
        /// Function to send the command updating the value
        /// of the input range when needed
        /// </summary>
        public void UpdateRange()
        {
            // Input ranges come from the base controller's InputRangeELow and InputRangeILow when
            // the relay table is built.
            LVEmsCommand emsCommand = this.BuildRelayTable(this.InputRangeELow(), this.InputRangeILow());
            dataReceiver.AddCommand9063(emsCommand, LVEmsGlobal.PoolAdding.addNoChk);
        }

        public void UpdateEncoderPPR(LVEmsGlobal.EncoderEnum value)
        {
            LVEmsCommand emsCommand = this.BuildEncoderPPRTable(value);
            dataReceiver.AddCommand9063(emsCommand, LVEmsGlobal.PoolAdding.addNoChk);
        }

        /// <summary>
        /// Build and send the command to update
        /// the output values.
        /// </summary>
        public void UpdateAnalogOutputs()
        {
            //name:AnalogOutputSet
            LVEmsCommand emsCommand = this.BuildAnalogOutputTable();
            dataReceiver.AddCommand9063(emsCommand, LVEmsGlobal.PoolAdding.addNoChk);
        }

        #region Graphical commands

        /// <summary>
        /// Builds the frame in a fixed order: the two raw values, the DC flags, and then one
        /// frequency, amplitude and control triple for each channel.
        /// </summary>
        public LVEmsCommand BuildAnalogOutputTable()
        {
            byte[] analogOutputData = new byte[11];
            byte temp = 0;
            float floatValue;

            // The high byte of the value is offset by 0x10 for channel 0 and by 0x50 for channel
            // 1. For example, a value of 0x123 on channel 0 gives bytes 0x11 and 0x23.
            analogOutputData[0] = (byte)((analogOutputValue[0] >> 8) + 0x10);
            analogOutputData[1] = (byte)(analogOutputValue[0] & 0xFF);

            analogOutputData[2] = (byte)((analogOutputValue[1] >> 8) + 0x50);
            analogOutputData[3] = (byte)(analogOutputValue[1] & 0xFF);

            analogOutputData[4] = 0x00;
            // Bit 0 flags channel 0 as DC and bit 1 flags channel 1.
            if (analogOutputFunction[0] == LVEmsAnalogOutput.FunctionType.DC)
                analogOutputData[4] |= 0x01;
            if (analogOutputFunction[1] == LVEmsAnalogOutput.FunctionType.DC)
                analogOutputData[4] |= 0x02;

            // The frequency is truncated to a whole number; for example, 59.7 is sent as 59.
            analogOutputData[5] = (byte)(int)this.analogOutputFrequency[0];
            floatValue = this.analogOutputAmplitude[0] * 10f;
            // The amplitude is scaled by 10, and only the second byte of the pair is kept. The
            // first byte goes into temp and is dropped, so 5 V is sent as 50.
            Utils.ConvertFloatInTwoBytes(floatValue, ref temp, ref analogOutputData[6]);
            // The control byte adds 4 when the channel is Active to the waveform's enum value. For
            // example, an active channel with waveform value 1 gives 5.
            analogOutputData[7] = (byte)((this.analogOutputStartStop[0] == StartStopStatus.Active) ? 4 : 0);
            analogOutputData[7] += ((byte)(int)this.analogOutputWaveform[0]);

            analogOutputData[8] = (byte)(int)this.analogOutputFrequency[1];
            floatValue = this.analogOutputAmplitude[1] * 10f;
            Utils.ConvertFloatInTwoBytes(floatValue, ref temp, ref analogOutputData[9]);
            analogOutputData[10] = (byte)((this.analogOutputStartStop[1] == StartStopStatus.Active) ? 4 : 0);
            analogOutputData[10] += (byte)(int)this.analogOutputWaveform[1];

            LVEmsCommand emsCommand = new LVEmsCommand();
            emsCommand.name = LVEmsGlobal.Commands.AnalogOutputSet;
            emsCommand.command = analogOutputData;
            emsCommand.length = 0;
            emsCommand.module = LVEmsGlobal.Module.MODULE_9063;
            return emsCommand;
        }

        #endregion

        #endregion
    }
}
