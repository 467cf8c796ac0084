/*
 * Converts raw samples of 16 input channels into physical values and chooses the calibration each
 * channel uses. Each channel has a count window, inputMin to inputMax within 0 to 4095, and a
 * physical span, inputRangeMin to inputRangeMax; channels 0 to 3 follow inputRangeE, channels 4 to
 * 7 follow inputRangeI, and channels 8 to 15 take their calibration from the module.
 * Convert9063Data applies the mapping and records the extreme counts seen on each channel.
 * TestInputRange then uses those extremes to set clipping flags and loads window and span from
 * acq9063, while ResetInputMinMax starts a new observation and GetConvertedValue maps a physical
 * level back to a count.
 */
#region Using directives


using RaltaLia.GarmeTec.LVEmsCommon;
#endregion

namespace RaltaLia.GarmeTec.Acq
{
    public class LV9063Controller
    {
        //----------------------------------------------------------
        // Constants
        //----------------------------------------------------------
        private const int INPUT_STEP = 20;  // 20 -> more versatile and enough resolution for 0..0.1mA
        private const int INPUT_MIN = 0;
        private const int INPUT_MAX = 4095;
        /// <summary>
        /// Equal to int.MaxValue; minimums start at it and maximums at its negative, so the first
        /// sample replaces both.
        /// </summary>
        private const int INPUT_RESET = 0x7FFFFFFF;


        /// <summary>
        /// Must be set through Acq9063; until then TestInputRange does nothing.
        /// </summary>
        private GarmeTecPtsServer acq9063;
        public LVEmsGlobal.InputRangeE[] inputRangeE = new LVEmsGlobal.InputRangeE[4];
        public LVEmsGlobal.InputRangeI[] inputRangeI = new LVEmsGlobal.InputRangeI[4];

        /// <summary>
        /// Indexed by channel: 0 to 3, 4 to 7 and 8 to 15 match inputRangeE, inputRangeI and the
        /// module's analog inputs.
        /// </summary>
        public float[] inputRangeMax = new float[16];
        public float[] inputRangeMin = new float[16];

        public int[] inputMax = new int[16];
        public int[] inputMin = new int[16];
        public int[] inputMaxValue = new int[16];
        public int[] inputMinValue = new int[16];

        /// <summary>
        /// Set by TestInputRange and cleared only by ResetInputMinMax.
        /// </summary>
        public bool[] clipping = new bool[16];

        public LV9063Controller()
        {
            InitInputRanges();
        }

        public GarmeTecPtsServer Acq9063
        {
            get
            {
                return acq9063;
            }
            set
            {
                acq9063 = value;
            }
        }

        public void InitInputRanges()
        {
            ResetInputMinMax();
            
            for (int i = 0; i < 4; i++)
            {
                // These defaults hold until TestInputRange reads the module's calibration: a full
                // count window with spans of ±800, ±40 and ±10.
                inputRangeE[i] = LVEmsGlobal.InputRangeE.INPUT_E_LOW;
                inputRangeMax[i] = 800;
                inputRangeMin[i] = -800;
                inputMax[i] = INPUT_MAX;
                inputMin[i] = INPUT_MIN;
            }
            for (int i = 0; i < 4; i++)
            {
                inputRangeI[i] = LVEmsGlobal.InputRangeI.INPUT_I_HIGH;
                inputRangeMax[4 + i] = 40;
                inputRangeMin[4 + i] = -40;
                inputMax[4 + i] = INPUT_MAX;
                inputMin[4 + i] = INPUT_MIN;
            }
            for (int i = 0; i < 8; i++)
            {
                inputRangeMax[8 + i] = 10;
                inputRangeMin[8 + i] = -10;
                inputMax[8 + i] = INPUT_MAX;
                inputMin[8 + i] = INPUT_MIN;
            }
        }

        public void Convert9063Data(int nbInput, int[] inputs, int nbPoints, byte[] data, float[] realData)
        {
            int inputNo, inputConverted;
            float countMaxMin, countMin, rangeMaxMin, rangeMin;

            for (int i = 0; i < nbInput; i++)
            {
                // inputs holds acquisition numbers; FromAcqToOrg turns each one into the index
                // used by the per-channel arrays, while the output keeps the input order i.
                inputNo = LVEmsGlobal.FromAcqToOrg(inputs[i]);
                countMaxMin = inputMax[inputNo] - inputMin[inputNo];
                countMin = inputMin[inputNo];
                rangeMaxMin = inputRangeMax[inputNo] - inputRangeMin[inputNo];
                rangeMin = inputRangeMin[inputNo];

                for (int j = 0; j < nbPoints; j++)
                {
                    // Sample j of input i sits at i + j × nbInput as two bytes, low byte first,
                    // and the count is inverted; for example, bytes 255 and 7 give 2047, inverted
                    // to 2048, which with window 0 to 4095 and span ±800 gives 2048 / 4095 × 1600
                    // − 800 ≈ 0.2.
                    inputConverted = INPUT_MAX - (data[(i + j * nbInput) * 2] + data[((i + j * nbInput) * 2) + 1] * 256);
                    if (inputConverted > inputMaxValue[inputNo]) inputMaxValue[inputNo] = inputConverted;
                    if (inputConverted < inputMinValue[inputNo]) inputMinValue[inputNo] = inputConverted;

                    realData[i + j * nbInput] = (inputConverted - countMin) / countMaxMin *
                        rangeMaxMin + rangeMin;
                }
            }
        }

        public void ResetInputMinMax()
        {
            // Restarts extreme tracking and clears clipping on all 16 channels, so that
            // TestInputRange judges only samples taken after this call.
            for (int i = 0; i < 16; i++)
            {
                inputMinValue[i] = INPUT_RESET;
                inputMaxValue[i] = -INPUT_RESET;
                clipping[i] = false;
            }
        }

        public void TestInputRange()
        {
            if (acq9063 != null)
            {
                int lowAI, highAI;

                for (int i = 0; i < 16; i++)
                {
                    // A channel is flagged when its extremes reached 4094 or 0; channels with no
                    // samples keep their sentinels and are not flagged.
                    if (inputMaxValue[i] >= INPUT_MAX - 1 || inputMinValue[i] <= INPUT_MIN)
                    {
                        clipping[i] = true;
                    }
                }
                for (int i = 0; i < 4; i++)
                {

                    // In INPUT_E_LOW the span follows the samples: a full-scale extreme selects
                    // the high calibration with ±800, extremes strictly between 1862 and 2231
                    // select the low one with ±80, and anything else keeps the current choice. The
                    // two tests cannot both hold, and a minimum still at INPUT_RESET means no
                    // samples were seen.
                    if (inputRangeE[i] == LVEmsGlobal.InputRangeE.INPUT_E_LOW)
                    {
                        lowAI = 2231;
                        highAI = 1862;
                        if (inputMaxValue[i] != INPUT_RESET && inputMinValue[i] != INPUT_RESET)
                        {
                            if (inputMaxValue[i] >= INPUT_MAX || inputMinValue[i] <= INPUT_MIN)
                            {
                                inputMax[i] = acq9063.GetInputHighMax(i);
                                inputMin[i] = acq9063.GetInputHighMin(i);
                                inputRangeMax[i] = 800;
                                inputRangeMin[i] = -800;
                            }
                        }
                        if (inputMaxValue[i] != INPUT_RESET && inputMinValue[i] != INPUT_RESET && inputMaxValue[i] < lowAI && inputMinValue[i] > highAI)
                        {
                            inputMax[i] = acq9063.GetInputLowMax(i);
                            inputMin[i] = acq9063.GetInputLowMin(i);
                            inputRangeMax[i] = 80;
                            inputRangeMin[i] = -80;
                        }
                    }
                    else if (inputRangeE[i] == LVEmsGlobal.InputRangeE.MAX_150_V)
                    {
                        // The fixed settings force the low (±80) or high (±800) calibration
                        // regardless of the samples.
                        inputMax[i] = acq9063.GetInputLowMax(i);
                        inputMin[i] = acq9063.GetInputLowMin(i);
                        inputRangeMax[i] = 80;
                        inputRangeMin[i] = -80;
                    }
                    else if (inputRangeE[i] == LVEmsGlobal.InputRangeE.MAX_600_V)
                    {
                        inputMax[i] = acq9063.GetInputHighMax(i);
                        inputMin[i] = acq9063.GetInputHighMin(i);
                        inputRangeMax[i] = 800;
                        inputRangeMin[i] = -800;
                    }
                }

                for (int i = 0; i < 4; i++)
                {
                    // Current channels take the low (±4) or high (±40) calibration according to
                    // their setting.
                    if (inputRangeI[i] == LVEmsGlobal.InputRangeI.INPUT_I_LOW)
                    {
                        inputMax[4 + i] = acq9063.GetInputLowMax(4 + i);
                        inputMin[4 + i] = acq9063.GetInputLowMin(4 + i);
                        inputRangeMax[4 + i] = 4;
                        inputRangeMin[4 + i] = -4;
                    }
                    else if (inputRangeI[i] == LVEmsGlobal.InputRangeI.INPUT_I_HIGH)
                    {
                        inputMax[4 + i] = acq9063.GetInputHighMax(4 + i);
                        inputMin[4 + i] = acq9063.GetInputHighMin(4 + i);
                        inputRangeMax[4 + i] = 40;
                        inputRangeMin[4 + i] = -40;
                    }
                }
                for (int i = 0; i < 8; i++)
                {
                    // Analog channels take both the count window and the span from the module.
                    inputMax[8 + i] = acq9063.GetInputAIMax(i);
                    inputMin[8 + i] = acq9063.GetInputAIMin(i);
                    inputRangeMax[8 + i] = acq9063.GetInputAIMaxRange(i);
                    inputRangeMin[8 + i] = acq9063.GetInputAIMinRange(i);
                }
            }
        }

        public float GetConvertedValue(float level, int input)
        {
            // Inverts Convert9063Data's mapping and gives a count on the inverted scale; for
            // example, level 0 with window 0 to 4095 and span ±800 gives 800 × 4095 / 1600 =
            // 2047.5.
            return inputMin[input] + (level - inputRangeMin[input]) *
                (inputMax[input] - inputMin[input]) /
                (inputRangeMax[input] - inputRangeMin[input]);
        }

        public LVEmsGlobal.InputRangeE GetInputRangeE(int index)
        {
            // Only the span is checked: 800 reports MAX_600_V and any other span reports
            // MAX_150_V, so INPUT_E_LOW is never returned.
            if (inputRangeMax[index] == 800)
            {
                return LVEmsGlobal.InputRangeE.MAX_600_V;
            }
            else
            {
                return LVEmsGlobal.InputRangeE.MAX_150_V;
            }
        }
        public LVEmsGlobal.InputRangeI GetInputRangeI(int index)
        {
            // Only a span of 40 reports INPUT_I_HIGH, so the ±4 set for INPUT_I_LOW reads back as
            // INPUT_I_LOW.
            if (inputRangeMax[4 + index] == 40)
            {
                return LVEmsGlobal.InputRangeI.INPUT_I_HIGH;
            }
            else
            {
                return LVEmsGlobal.InputRangeI.INPUT_I_LOW;
            }
        }
    }
}
