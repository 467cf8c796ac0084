using System;
using System.Windows.Forms;

namespace RaltaLia.GarmeTec.Acq
{
    /// <summary>
    /// Base interface server. Its connect, read and write methods report failure (-1 or false)
    /// until a subclass overrides them, and the limit arrays start zeroed.
    /// </summary>
    public class GarmeTecPtsServer
    {
        #region properties
        /// <summary>
        /// High logic level max values
        /// </summary>
        protected int[] inputHighMax = new int[8];
        /// <summary>
        /// High logic level min values
        /// </summary>
        protected int[] inputHighMin = new int[8];
        /// <summary>
        /// Low logic level max value
        /// </summary>
        protected int[] inputLowMax = new int[8];
        /// <summary>
        /// Low logic level min value;
        /// </summary>
        protected int[] inputLowMin = new int[8];
        /// <summary>
        /// Analog input max value;
        /// </summary>
        protected int[] inputAIMax = new int[8];
        /// <summary>
        /// Analog input min value
        /// </summary>
        protected int[] inputAIMin = new int[8];
        /// <summary>
        /// Analog output max value;
        /// </summary>
        protected int[] outputAOMax = new int[2];
        /// <summary>
        /// Analog output min value;
        /// </summary>
        protected int[] outputAOMin = new int[2];
        /// <summary>
        /// Min Range of analog inputs
        /// </summary>
        protected float[] inputAIMinRange = new float[8];
        /// <summary>
        /// Max Range of analog inputs
        /// </summary>
        protected float[] inputAIMaxRange = new float[8];
        /// <summary>
        /// Range for current inputs
        /// </summary>
        protected LVEmsCommon.LVEmsGlobal.InputRangeI[] inputRangeI = new LVEmsCommon.LVEmsGlobal.InputRangeI[4];
        /// <summary>
        /// Range for electric inputs
        /// </summary>
        protected LVEmsCommon.LVEmsGlobal.InputRangeE[] inputRangeE = new LVEmsCommon.LVEmsGlobal.InputRangeE[4];        
        #endregion
        #region public method
        /// <summary>
        /// Max High logic input value
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns></returns>
        public int GetInputHighMax(int index)
        {
            // Every getter returns 0 for an out-of-range index instead of throwing, so a 0 result
            // cannot be told apart from a stored zero.
            if (index < 0 || index >= inputHighMax.Length)
                return 0;
            return inputHighMax[index];
        }
        /// <summary>
        /// Min High logic input value
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns></returns>
        public int GetInputHighMin(int index)
        {
            if (index < 0 || index >= inputHighMin.Length)
                return 0;
            return inputHighMin[index];
        }
        /// <summary>
        /// Max low logic input value
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns></returns>
        public int GetInputLowMax(int index)
        {
            if (index < 0 || index >= inputLowMax.Length)
                return 0;
            return inputLowMax[index];
        }
        /// <summary>
        /// Min low logic input value
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns></returns>
        public int GetInputLowMin(int index)
        {
            if (index < 0 || index >= inputLowMin.Length)
                return 0;
            return inputLowMin[index];
        }
        /// <summary>
        /// Max analog input value
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns></returns>
        public int GetInputAIMax(int index)
        {
            if (index < 0 || index >= inputAIMax.Length)
                return 0;
            return inputAIMax[index];
        }
        /// <summary>
        /// Min analog input value
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns></returns>
        public int GetInputAIMin(int index)
        {
            if (index < 0 || index >= inputAIMin.Length)
                return 0;
            return inputAIMin[index];
        }
        /// <summary>
        /// Max analog output value
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns></returns>
        public int GetOutputAOMax(int index)
        {
            if (index < 0 || index >= outputAOMax.Length)
                return 0;
            return outputAOMax[index];
        }
        /// <summary>
        /// Min analog output value
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns></returns>
        public int GetOutputAOMin(int index)
        {
            if (index < 0 || index >= outputAOMin.Length)
                return 0;
            return outputAOMin[index];
        }
        /// <summary>
        /// Gets physical analog input range Min value
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns></returns>
        public float GetInputAIMinRange(int index)
        {
            if (index >= 0 && index < inputAIMinRange.Length)
                return inputAIMinRange[index];
            return 0;
        }
        /// <summary>
        /// Gets physical analog input range Max value
        /// </summary>
        /// <param name="index">Index</param>
        /// <returns></returns>
        public float GetInputAIMaxRange(int index)
        {
            if (index >= 0 && index < inputAIMaxRange.Length)
                return inputAIMaxRange[index];
            return 0;
        }
        /// <summary>
        /// Sets physical analog input range
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="rangeMin">Range Min</param>
        /// <param name="rangeMax">Range Max</param>
        public void SetAIInputRange(int index, float rangeMin, float rangeMax)
        {
            // Only the length of the min array is checked, so the min and max range arrays must
            // keep the same length.
            if (index >= 0 && index < inputAIMinRange.Length)
            {
                inputAIMinRange[index] = rangeMin;
                inputAIMaxRange[index] = rangeMax;
            }
        }

        /// <summary>
        /// Sets range of a current input (I)
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="range">Range Current (I)</param>
        public void SetInputRangeI(int index, LVEmsCommon.LVEmsGlobal.InputRangeI range)
        {
            // Indexes outside 0-3 are ignored silently.
            if (index >= 0 && index < inputRangeI.Length)
                inputRangeI[index] = range;
        }
        /// <summary>
        /// Sets range of electrical input (E)
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="range">Range Electrical (E)</param>
        public void SetInputRangeE(int index, LVEmsCommon.LVEmsGlobal.InputRangeE range)
        {
            if (index >= 0 && index < inputRangeI.Length)
                inputRangeE[index] = range;
        }
        #endregion
        /// <summary>
        /// Returns -1 unless a subclass overrides it.
        /// </summary>
        public virtual int Connect(LVEmsCommon.LVEmsGlobal.Module moduleType, int moduleIndex)
        {
            return -1;
        }

        /// <summary>
        /// Returns false unless a subclass overrides it; callers should treat false as "no data
        /// read".
        /// </summary>
        public virtual bool ReadAcq(int length, byte[] data, byte endPoint)
        {
            return false;
        }
        /// <summary>
        /// Reads data from PTS
        /// </summary>
        /// <param name="data">Buffer</param>
        /// <returns></returns>
        public virtual bool ReadAcq(byte[] data)
        {
            return false;
        }

        /// <summary>
        /// Returns false unless a subclass overrides it, so a command sent through this base class
        /// is never written.
        /// </summary>
        public virtual bool WriteAcq(LVEmsCommand cmd)
        {
            return false;
        }
        /// <summary>
        /// Gets serial number from PTS
        /// </summary>
        /// <param name="sn">Serial number</param>
        public virtual void GetModuleSerialNumber(ref string sn)
        {
        }

        /// <summary>
        /// Does nothing here; subclasses that hold a connection release it by overriding this.
        /// </summary>
        public virtual void Dispose()
        {
        }

    }
}
